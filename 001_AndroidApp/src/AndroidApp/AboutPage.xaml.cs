/*
 * Builds the About screen: a fixed list of menu entries, a version label and a share command, all
 * exposed as properties of the page, which is its own binding context. Picking a list entry runs
 * the selection handler, which switches on the entry's type. Depending on the type, it pushes a
 * browser page, asks MainMdp to show another page, or opens an outside address through the
 * platform launcher. The handler then clears the selection so the same entry can be picked again.
 */
using AndroidApp.Pages;
using DataTransferObjectsLib;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Display order of the rows is the order of the Add calls in the constructor.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AboutPageViewModel> MenuItems { get; set; }
        /// <summary>
        /// Built once at construction from the installed version string and never refreshed.
        /// </summary>
        public string VersionName { get; set; }
        public Client_Xamarin Client { get; set; }
        public Command<string> ShareAppCommand { get; set; }
        public AboutPage()
        {
            InitializeComponent();

            // Read once from MainMdp here; the page keeps whatever value that was at construction.
            Client = MainMdp.Client;

            MenuItems = new System.Collections.ObjectModel.ObservableCollection<AboutPageViewModel>();

            VersionName = "Версия приложения: " + AppInfo.VersionString;

            try
            {
                MenuItems.Add(new AboutPageViewModel()
                {
                    IconSource = "\uF505",
                    Title = "Политика конфиденциальности и Правила",
                    Type = AboutPageViewModel.AboutType.PrivacyPolicy,
                    FontFamily = "FontAwesome5Solid.otf#Regular"
                });
            }
            catch(Exception ex) { }

            MenuItems.Add(new AboutPageViewModel()
            {
                IconSource = FontAwesome.FontAwesome5Solid.Star,
                Title = "Оценить приложение",
                Type = AboutPageViewModel.AboutType.Rate,
                FontFamily = "FontAwesome5Solid.otf#Regular"
            });

            MenuItems.Add(new AboutPageViewModel()
            {
                IconSource = "\uF590",
                Title = "Служба поддержки",
                Type = AboutPageViewModel.AboutType.Support,
                FontFamily = "FontAwesome5Solid.otf#Regular"
            });
            MenuItems.Add(new AboutPageViewModel()
            {
                IconSource = "\uF121",
                Title = "Приложения разработчика",
                Type = AboutPageViewModel.AboutType.AppsFromDev,
                FontFamily = "FontAwesome5Solid.otf#Regular"
            });

            MenuItems.Add(new AboutPageViewModel()
            {
                IconSource = FontAwesome.FontAwesome5Brands.Telegram,
                Title = "Мы в Telegram",
                Type = AboutPageViewModel.AboutType.WeOnTelegram,
                FontFamily = "FontAwesome5Brands.otf#Regular"
            });

            ShareAppCommand = new Command<string>(async (parameter) =>
            {
                // The command parameter becomes the promo code in the shared text; a null
                // parameter is concatenated as empty text.
                await Share.RequestAsync("Скачивай приложение RennoRio - продвижение для VK, вводи мой промокод: " + parameter + " и получай 25 монет на старте!" +
                                          "\n\nhttps://play.google.com/store/apps/details?id=rennorio.app", "RennoRio - продвижение для VK");
            });

            // Set last, after every bound property has its value; these auto-properties raise no
            // change notification, so assigning them after this line would not update the view.
            BindingContext = this;
        }

        private async void MenuItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection in the finally block raises this event again with a null
            // item, and this type test returns early for that case.
            if (!(e.SelectedItem is AboutPageViewModel item))
                return;
            try
            {
                switch (item.Type)
                {
                    case AboutPageViewModel.AboutType.PrivacyPolicy:
                        // The policy page is loaded from the server base address in
                        // MainMdp.MainUri plus a fixed path and shown in a browser page pushed
                        // onto this page's navigation stack.
                        VkTaskBrowser vkBrowser = new VkTaskBrowser(MainMdp.MainUri + "api/account/PrivacyPolicy/");
                        vkBrowser.Title = "Политика конфиденциальности";

                        await Navigation.PushAsync(vkBrowser);
                        break;

                    case AboutPageViewModel.AboutType.Rate:
                        // iOS uses the in-app review prompt when the plugin reports support and
                        // shows an alert otherwise; platforms other than iOS and Android do
                        // nothing for this entry.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            if (Plugin.StoreReview.CrossStoreReview.IsSupported)
                                await Plugin.StoreReview.CrossStoreReview.Current.RequestReview(false);
                            else
                                await DisplayAlert("Упс", "Кажется, на данный момент функция не поддерживается", "Хорошо");
                        }

                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // The store listing opens only if the launcher says it can; otherwise
                            // nothing happens and no message is shown.
                            if (await Launcher.CanOpenAsync(new Uri("https://play.google.com/store/apps/details?id=rennorio.app&hl=ru")))
                                await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=rennorio.app&hl=ru"));
                        }
                        break;

                    case AboutPageViewModel.AboutType.Support:
                        // Hands the page type and title to MainMdp instead of pushing onto this
                        // page's own navigation stack.
                        MainMdp.ChangeDetailRequested(typeof(AndroidApp.Pages.CustomerSupport), "Техподдержка");
                        break;

                    case AboutPageViewModel.AboutType.AppsFromDev:
                        // Each platform opens its own developer listing; on any other platform
                        // this entry does nothing.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            if (await Launcher.CanOpenAsync(new Uri("https://play.google.com/store/apps/developer?id=RennoRio.app")))
                                await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/developer?id=RennoRio.app"));
                        }
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            if (await Launcher.CanOpenAsync(new Uri("https://apps.apple.com/ru/developer/sample-developer/id0000000000")))
                                await Launcher.OpenAsync(new Uri("https://apps.apple.com/ru/developer/sample-developer/id0000000000"));
                        }
                        break;

                    case AboutPageViewModel.AboutType.WeOnTelegram:
                        // Opens the channel only when the launcher can handle the address, and
                        // stays silent otherwise.
                        if (await Launcher.CanOpenAsync(new Uri("https://t.me/RennoRioApp")))
                            await Launcher.OpenAsync(new Uri("https://t.me/RennoRioApp"));
                        break;

                    default:
                        // Reached only by a Type value not matched above; every entry added in the
                        // constructor has its own case.
                        await DisplayAlert("Упс", "Кажется, ваше устройство не поддерживает данное действие", "Ок");
                        break;
                }
            }
            finally
            {
                // Unselect the cell
                MenuItemsListView.SelectedItem = null;
            }
        }
    }
}
