/*
 * Displays a page whose XAML bindings read the given text and title from the page itself.
 */
using Xamarin.Forms; using Xamarin.Forms.Xaml;

namespace AndroidApp.Pages {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class PlainTextPage : ContentPage {

		public string PlainText { get; set; }

		public string CustomTitle { get; set; }

		public PlainTextPage(string text, string title) {
			InitializeComponent ();
			PlainText = text;
			CustomTitle = title;
			// Assigned last because these plain properties raise no change notifications, so
			// bindings only see values set beforehand.
			BindingContext = this;
		}
	}
}
