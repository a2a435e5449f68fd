/*
 * Page holding a single WebView that fills the page height and loads the given link, under a fixed
 * title.
 */
using Xamarin.Forms;

namespace AndroidApp
{
    public class VkTaskBrowser : ContentPage
    {
        public WebView WebView { get; set; }
        public VkTaskBrowser(string linkToVkItem)
        {
            Title = "< проверить выполнение";
            // The link string is implicitly converted to a URL source for the WebView.
            WebView = new WebView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = linkToVkItem
            };
            var stackLayout = new StackLayout();
            stackLayout.Children.Add(WebView);
            Content = stackLayout;
        }
    }
}
