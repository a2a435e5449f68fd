/*
 * Lets the user pick one offer type in a popup. The constructor copies App.OfferType into the
 * page's own property and binds the page to itself, so the tap handlers change only that local
 * copy and raise a change notification for the XAML. Only the confirm button writes the choice
 * back to App.OfferType and closes every open popup, so leaving any other way keeps the app-wide
 * value.
 */
using Library;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class PrefTaskSelectPopUpPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Holds the pending selection until the confirm button writes it back.
        /// </summary>
        public OfferType OfferType { get; set; }

        public PrefTaskSelectPopUpPage ()
        {
            InitializeComponent ();
            OfferType = App.OfferType;
            BindingContext = this;
        }

        async void PrefTypeProvidedButton_Clicked(System.Object sender, System.EventArgs e) {
            App.OfferType = OfferType;
            // Pops the whole popup stack, animated, not just this page.
            await PopupNavigation.Instance.PopAllAsync (true);
        }

        void AllTypes_Tapped(System.Object sender, System.EventArgs e) {
            // The all-types choice is stored as OfferType.None.
            OfferType = OfferType.None;
            // The property raises no change event itself, so without this the XAML check-mark
            // triggers never move.
            OnPropertyChanged ("OfferType");
        }

        void Likes_Tapped(System.Object sender, System.EventArgs e) {
            OfferType = OfferType.Like;
            OnPropertyChanged ("OfferType");
        }

        void Friends_Tapped(System.Object sender, System.EventArgs e) {
            OfferType = OfferType.Friend;
            OnPropertyChanged ("OfferType");
        }

        void Comments_Tapped(System.Object sender, System.EventArgs e) {
            OfferType = OfferType.Comment;
            OnPropertyChanged ("OfferType");
        }

        void Groups_Tapped(System.Object sender, System.EventArgs e) {
            OfferType = OfferType.Group;
            OnPropertyChanged ("OfferType");
        }

        void Reposts_Tapped(System.Object sender, System.EventArgs e) {
            OfferType = OfferType.Repost;
            OnPropertyChanged ("OfferType");
        }
    }
}
