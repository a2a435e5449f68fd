/*
 * Builds a tappable menu tile whose tap command records the chosen offer type on the shared
 * App.OfferConstructor and swaps the detail page of MainMdp. The tile binds its XAML to itself,
 * and can play a short bounce when it is placed into a parent.
 */
using AndroidApp.Pages;
using Library;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuTile : ContentView
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type Type { get; set; }
        public Client_Xamarin Client { get; set; }
        public ICommand TappedCommand { get; set; }

        /// <summary>
        /// Set only by the full constructor, so tiles built with the empty constructor never
        /// animate.
        /// </summary>
        private bool _isAnimated { get; set; }

        public string AccentColor { get; set; }
        public OfferType OfferType { get; set; }
        public MenuTile()
        {

        }
        public MenuTile(string title, string faicone, Type targetType, Client_Xamarin client, OfferType offerType, bool isAnimated, string accentColor)
        {
            // InitializeComponent runs first so the named ActivityIndicator exists before the
            // command can touch it.
            InitializeComponent();
            Title = title;
            Icon = faicone;
            Type = targetType;
            OfferType = offerType;
            Client = client;
            _isAnimated = isAnimated;
            AccentColor = accentColor;
            // The branch is chosen by the command parameter, not by the tile's own OfferType
            // property.
            TappedCommand = new Command<OfferType>(async (type) =>
            {
                ActivityIndicator.IsRunning = true;
                switch (type)
                {
                    case OfferType.Friend:
                        App.OfferConstructor.OfferType = OfferType.Friend; break;
                    case OfferType.Like:
                        App.OfferConstructor.OfferType = OfferType.Like; break;
                    case OfferType.Repost:
                        App.OfferConstructor.OfferType = OfferType.Repost; break;
                    case OfferType.Comment:
                        App.OfferConstructor.OfferType = OfferType.Comment; break;
                    case OfferType.Group:
                        App.OfferConstructor.OfferType = OfferType.Group; break;
                    case OfferType.None:
                        // None opens a different page and returns early, so the popup stack is not
                        // cleared on this path.
                        MainMdp.ChangeDetailRequested(typeof(VkGetTaskDone), "Заработать монеты");
                        return;
                }
                MainMdp.ChangeDetailRequested(typeof(VkCreateOfferV2), "Создать заказ");
                try
                {
                    await PopupNavigation.Instance.PopAllAsync();
                }
                 catch { }
            });
            // Set last so bindings read the values assigned above, since these properties raise no
            // change notifications.
            BindingContext = this;
        }
        protected override async void OnParentSet()
        {           
            base.OnParentSet();
            // OnParentSet also fires on removal, when Parent is null, so the bounce runs only on
            // attach.
            if (!_isAnimated || Parent == null) return;
            // Rises 75 units over 250 ms, then returns over 350 ms.
            await this.TranslateTo(0, -75, 250);
            await this.TranslateTo(0, 0, 350);
        }
    }
}
