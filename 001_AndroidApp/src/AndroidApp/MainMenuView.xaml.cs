using AndroidApp.Pages;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuView : ContentPage {
        public ObservableCollection<MasterPageItem> MenuItems { get; set; }
        public ListView ListView { get; set; }

        public ClientViewModel ClientView { get; set; }
        public Button LoginButton { get; set; }
        public Button SetEmailBtn { get; set; }
        public string VersionName { get; set; }
        public System.Windows.Input.ICommand RefreshBalance { get; set; }
        public System.Windows.Input.ICommand ShowTopUpPageCommand { get; set; }

        /// <summary>
        /// The constructor fills every property before BindingContext is set at the end. These
        /// auto-properties raise no change notification, so XAML bindings only see values that
        /// exist at that moment.
        /// </summary>
        public MainMenuView(ClientViewModel clientView) {
            InitializeComponent();
            ClientView = clientView;
            MenuItems = new ObservableCollection<MasterPageItem>();
            VersionName = $"Версия {AppInfo.VersionString}  support@contact.example";
            // These named XAML elements exist only after InitializeComponent, so they are exposed
            // afterwards.
            ListView = MenuListView;
            LoginButton = IOButton;
            SetEmailBtn = SetEmailButton;
            // The indicator stays visible for the whole awaited refresh. BalanceRefreshed is
            // called only when the refresh reports success, so a failed refresh leaves the shown
            // balance as it was.
            RefreshBalance = new Command(async () => {
                MainMenuActivityIndicator.IsRunning = true;
                if (await MainMdp.Client.RefreshBalance()) {
                    MainMdp.BalanceRefreshed();
                }
                MainMenuActivityIndicator.IsRunning = false;
            });
            ShowTopUpPageCommand = new Command(async () => {
                // Without a token no alert is shown at all, so the command does nothing before
                // sign-in.
                if (string.IsNullOrWhiteSpace(MainMdp.Client.JwtToken)) {
                    return;
                }
                // On Android the text explains how to earn coins inside the app. On other
                // platforms it points to the home page instead.
                var text = Device.RuntimePlatform == "Android"
                    ? "Вы можете получать монеты выполняя задания на страничке \"Заработать монеты\", забирая ежедневные бонусы и приглашая друзей по вашему промокоду. Монеты можно потратить на создание заказов на страничке \"Заказать\"."
                    : "Вы можете приобрести монеты на главной страничке.";

                // DisplayAlert returns true only for the accept button, "Купить монеты". Closing
                // the alert leaves the current page in place.
                if (await DisplayAlert("Монеты", text, "Купить монеты", "Закрыть")) {
                    MainMdp.ChangeDetailRequested(typeof(InAppPurchases), "Пополнение баланса");
                }
            });


            // Entries appear in the menu in the order they are added here. Each FontFamily key
            // must exist in the application resources, or the resource indexer throws while the
            // page is being constructed.
            MenuItems.Add(new MasterPageItem() {
                IconSource = "便",
                TargetType = typeof(HomePage),
                Title = "Главная",
                Details = "Главная",
                MenuOption = MenuOption.HomePage,
                BackingColor = Color.Transparent,
                IsFrameVisible = false,
                FontFamily = Application.Current.Resources["FontAwesomeSolid"]
            });

            // This entry and the next one share the same page type and MenuOption, so both open
            // the same page under different titles.
            MenuItems.Add(new MasterPageItem() {
                IconSource = "\uF189",
                TargetType = typeof(VkCreateOfferV2),
                Title = "Продвижение",
                Details = "Продвижение",
                MenuOption = MenuOption.CreateOrderPage,
                BackingColor = Color.Transparent,
                FontFamily = Application.Current.Resources["FontAwesomeBrands"],
                IsFrameVisible = false
            });

            MenuItems.Add(new MasterPageItem() {
                TargetType = typeof(VkCreateOfferV2),
                Title = "Заказать",
                Details = "Создание заказа",
                MenuOption = MenuOption.CreateOrderPage,
                IsFrameVisible = false,
                IconSource = "\uF055",
                BackingColor = Color.Transparent,
                ExtraColumnWight = 20,
                FontFamily = Application.Current.Resources["FontAwesomeSolid"]
            });

            MenuItems.Add(new MasterPageItem() {
                TargetType = typeof(VkGetTaskDone),
                Title = "Заработать монеты",
                Details = "Задания",
                MenuOption = MenuOption.GetTasksPage,
                IsFrameVisible = false,
                IconSource = "\uF51E",
                FontFamily = Application.Current.Resources["FontAwesomeSolid"],
                BackingColor = Color.Transparent,
                ExtraColumnWight = 20
            });

            MenuItems.Add(new MasterPageItem() {
                TargetType = typeof(VkMyOrders),
                Title = "Мои заказы",
                Details = "История заказов",
                MenuOption = MenuOption.MyOrdersPage,
                IsFrameVisible = false,
                IconSource = "\uF0AE",
                BackingColor = Color.Transparent,
                FontFamily = Application.Current.Resources["FontAwesomeSolid"],
                ExtraColumnWight = 20
            });

            MenuItems.Add(new MasterPageItem() {
                IconSource = "\uF059",
                TargetType = typeof(CustomerSupport),
                Title = "Техподдержка",
                Details = "Техподдержка",
                MenuOption = MenuOption.CustomerSupportPage,
                BackingColor = Color.Transparent,
                FontFamily = Application.Current.Resources["FontAwesomeSolid"],
                IsFrameVisible = false
            });

            MenuItems.Add(new MasterPageItem() {
                IconSource = "\uF4B9",
                TargetType = typeof(DepositsPage),
                Title = "Начисления",
                Details = "Начисления",
                MenuOption = MenuOption.DepositsPage,
                BackingColor = Color.Transparent,
                FontFamily = Application.Current.Resources["FontAwesomeSolid"],
                IsFrameVisible = false
            });

            MenuItems.Add(new MasterPageItem() {
                IconSource = "\uF0C0",
                TargetType = typeof(ReferalPage),
                Title = "Рефералы",
                Details = "Рефералы",
                MenuOption = MenuOption.ReferalPage,
                BackingColor = Color.Transparent,
                FontFamily = Application.Current.Resources["FontAwesomeSolid"],
                IsFrameVisible = false
            });

            MenuItems.Add(new MasterPageItem() {
                IconSource = "\uF086",
                TargetType = typeof(ChattingPage),
                MenuOption = MenuOption.ChatPage,
                Title = "Чат",
                FontFamily = Application.Current.Resources["FontAwesomeSolid"],
                Details = "Чат",
                BackingColor = Color.Transparent,
                IsFrameVisible = false
            });


            MenuItems.Add(new MasterPageItem() {
                IconSource = "\uF013",
                FontFamily = Application.Current.Resources["FontAwesomeSolid"],
                TargetType = typeof(SettingsPage),
                Title = "Настройки",
                Details = "Настройки",
                BackingColor = Color.Transparent,
                MenuOption = MenuOption.OptionsMenu,
                IsFrameVisible = false
            });
            MenuItems.Add(new MasterPageItem() {
                IconSource = "\uF05A",
                TargetType = typeof(AboutPage),
                Title = "О приложении",
                Details = "О приложении",
                BackingColor = Color.Transparent,
                MenuOption = MenuOption.AboutPage,
                FontFamily = Application.Current.Resources["FontAwesomeSolid"],
                IsFrameVisible = false
            });

            // Bindings resolve against this page once this line runs, so every property above must
            // already hold its final value.
            BindingContext = this;
        }

        /// <summary>
        /// Notifications opens in the detail area through the same request that the purchase alert
        /// uses.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e) {
            MainMdp.ChangeDetailRequested(typeof(Notifications), "Уведомления");
        }
    }
}
