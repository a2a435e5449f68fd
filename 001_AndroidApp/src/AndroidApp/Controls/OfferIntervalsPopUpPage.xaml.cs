/*
 * Lets the user pick an offer interval in minutes with a slider, shows the value through bindings
 * to this page, and on confirmation writes it to App.OfferConstructor.OfferIntervals and closes
 * the popups.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferIntervalsPopUpPage : PopupPage
    {
        public int IntervalMinutes { get; set; }

        public OfferIntervalsPopUpPage()
        {
            InitializeComponent();

            // A stored interval of zero or less counts as unset, so the default is the slider
            // minimum plus two; a minimum of 1 gives 3.
            IntervalMinutes = App.OfferConstructor.OfferIntervals > 0 ?
                App.OfferConstructor.OfferIntervals :
                (int) IntervalSlider.Minimum + 2;

            // IntervalMinutes raises no change notice by itself, so the slider handlers call
            // OnPropertyChanged.
            BindingContext = this;
        }

        private void IntervalSlider_OnDragCompleted(object sender, EventArgs e)
        {
            IntervalMinutes = Convert.ToInt32(IntervalSlider.Value);
            OnPropertyChanged("IntervalMinutes");
        }

        private void IntervalSlider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Convert.ToInt32 rounds half to even, so 2.5 becomes 2.
            IntervalMinutes = Convert.ToInt32(e.NewValue);
            OnPropertyChanged("IntervalMinutes");
        }

        private async void IntervalsProvidedButton_Clicked(object sender, EventArgs e)
        {
            App.OfferConstructor.OfferIntervals = IntervalMinutes;
            // PopAllAsync closes every open popup, not only this page.
            await PopupNavigation.Instance.PopAllAsync();
        }
    }
}
