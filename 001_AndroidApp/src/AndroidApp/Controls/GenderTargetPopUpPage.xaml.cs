/*
 * Popup for picking a gender target: it starts from the value in App.OfferConstructor, lets taps
 * change a local copy, and writes that copy back only when the confirm button is clicked.
 */
using Library;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using AndroidApp.Controls;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenderTargetPopUpPage : PopupPage
    {
        public Gender Gender { get; set; }

        public GenderTargetPopUpPage()
        {
            InitializeComponent();

            // Because taps edit only this copy, closing the popup any other way leaves
            // App.OfferConstructor.Gender unchanged.
            Gender = App.OfferConstructor.Gender;
            // Binding to the page itself lets the XAML read Gender directly.
            BindingContext = this;
        }

        private void ForAll_Tapped(object sender, EventArgs e)
        {
            Gender = Gender.ALL;
            // The auto-property raises no change notice itself, so each tap handler must call
            // this, or the check marks stay put.
            OnPropertyChanged(nameof(Gender));
        }

        private void ForMen_Tapped(object sender, EventArgs e)
        {
            Gender = Gender.MAN;
            OnPropertyChanged(nameof(Gender));
        }

        private void ForWomen_Tapped(object sender, EventArgs e)
        {
            Gender = Gender.WOMAN;
            OnPropertyChanged(nameof(Gender));
        }

        private async void GenderProvidedButton_Clicked(object sender, EventArgs e)
        {
            App.OfferConstructor.Gender = Gender;
            // PopAllAsync closes every open popup, not just this one.
            await PopupNavigation.Instance.PopAllAsync();
        }
    }
}
