/*
 * Popup page that shows a title and a message, and closes on its OK button.
 */
using System;

using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayAlertPopUpPage
	{
		public string PlainText { get; set; }

		public DisplayAlertPopUpPage (string title, string text)
		{
			InitializeComponent ();

			PopupTitle.Text = title;
			PlainText = text;
			// Binding to itself lets the XAML read PlainText, which is set before this line.
			BindingContext = this;
		}

		private async void OkButton_Clicked(object sender, EventArgs e)
		{
		    // Pops every open popup, not only this one.
		    await PopupNavigation.Instance.PopAllAsync();
		}
	}
}
