/*
 * Popup for editing the offer link stored on App.OfferConstructor: the editor starts with the
 * current link, and the button saves the trimmed text and closes the popups.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;


namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferLinkPopUpPage : PopupPage
    {
        public OfferLinkPopUpPage()
        {
            InitializeComponent();

            LinkEditor.Text = App.OfferConstructor.OfferLink;
        }

        private async void LinkProvidedButton_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(LinkEditor.Text))
                App.OfferConstructor.OfferLink = LinkEditor.Text.Trim();
            else
            {
                // Blank input keeps the stored link and refocuses the editor, so the popup stays
                // open.
                LinkEditor.Focus();
                return;
            }

            // Closes every open popup with animation, not only this one.
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
