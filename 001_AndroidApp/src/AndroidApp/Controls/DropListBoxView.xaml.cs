/*
 * Shows a tappable drop-down style box whose XAML binds to the view itself, exposing text, text
 * colour and a chevron flag with change notifications. A tap opens a popup page chosen by the Type
 * string. "PrefTasks" is handled on its own, while every other type first checks the shared offer
 * constructor's state.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Library;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropListBoxView : ContentView
    {
        private string _text;
        private bool _withChevron = false;
        private string _textColor;

        public DropListBoxView()
        {
            InitializeComponent();
            // Binding to itself lets the XAML bindings resolve against Text, TextColor and
            // WithChevron, and each setter's OnPropertyChanged refreshes what is shown.
            this.BindingContext = this;
        }

        public bool WithChevron
        {
            get
            {
                return _withChevron;
            }
            set
            {
                _withChevron = value;
                OnPropertyChanged(nameof(WithChevron));
            }
        }
        
        public string TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Type raises no change notification and is read only when a tap happens, so changing it
        /// affects the next tap only.
        /// </summary>
        public string Type { get; set; }

        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // A null, empty or whitespace Type makes taps do nothing.
            if (string.IsNullOrWhiteSpace(Type))
                return;

            // PrefTasks is checked before the offer state, so its popup opens even when no offer
            // type has been chosen.
            if (Type == "PrefTasks")
            {
                await PopupNavigation.Instance.PushAsync(new PrefTaskSelectPopUpPage(), true);
                return;
            }

            // Until an offer type is set, any other Type, such as "OfferCount" or an unrecognised
            // value, opens OfferTypePopUpPage instead, so the type gets picked first. Once it is
            // set, unmatched Type values open nothing.
            if (App.OfferConstructor.OfferType == OfferType.None)
                await PopupNavigation.Instance.PushAsync(new OfferTypePopUpPage(), true);
            else if (Type == "OfferType")
                await PopupNavigation.Instance.PushAsync(new OfferTypePopUpPage(), true);
            else if (Type == "OfferLink")
                await PopupNavigation.Instance.PushAsync(new OfferLinkPopUpPage(), true);
            else if (Type == "OfferCount")
                await PopupNavigation.Instance.PushAsync(new OfferCountPopUpPage(), true);
            else if (Type == "OfferGender")
                await PopupNavigation.Instance.PushAsync(new GenderTargetPopUpPage(), true);
            else if (Type == "OfferComment")
                await PopupNavigation.Instance.PushAsync(new OfferCommentPopUpPage(), true);
            else if (Type == "OfferIntervals")
                await PopupNavigation.Instance.PushAsync(new OfferIntervalsPopUpPage(), true);
        }
    }
}
