/*
 * Builds the side menu page: a list of navigation entries under a header with the client's name,
 * email and balances, and above a footer with bonus, version, email and login buttons. The
 * constructor loads the XAML first. BuildMenu then throws away the XAML list, keeping only its
 * item template, and rebuilds the list, header and footer in code. The constructor then fills the
 * entries and creates the commands. It sets the page as its own binding context last, so every
 * binding path used in BuildMenu resolves against this page's properties. Page changes and balance
 * refreshes are handed to MainMdp, passing a page type and a title for navigation.
 */
using AndroidApp.Pages;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using ListView = Xamarin.Forms.ListView;
using Xamarin.Forms.Xaml;

namespace AndroidApp {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuView : ContentPage {
        /// <summary>
        /// Bound as the list's items source through the "MenuItems" path. The order of Add calls in
        /// the constructor is the order shown on screen.
        /// </summary>
        public ObservableCollection<MasterPageItem> MenuItems { get; set; }
        /// <summary>
        /// These auto-properties raise no change notification. Assigning a new value after the
        /// binding context is set will not update bindings that already read it.
        /// </summary>
        public ListView ListView { get; set; }

        /// <summary>
        /// Source for the header's "ClientView.*" bindings: name, email, email alignment, balance
        /// and reserved balance.
        /// </summary>
        public ClientViewModel ClientView { get; set; }
        /// <summary>
        /// Points at the footer buttons built in BuildMenu, so other code can attach handlers; none
        /// are attached here.
        /// </summary>
        public Button LoginButton { get; set; }
        public Button SetEmailBtn { get; set; }
        /// <summary>
        /// Shown at the bottom of the footer through the "VersionName" binding.
        /// </summary>
        public string VersionName { get; set; }
        /// <summary>
        /// Bound to the tap gesture on the refresh icon in the header's bottom band.
        /// </summary>
        public System.Windows.Input.ICommand RefreshBalance { get; set; }
        /// <summary>
        /// Bound to the tap gesture on the balance label; opens the coin dialog described below.
        /// </summary>
        public System.Windows.Input.ICommand ShowTopUpPageCommand { get; set; }

        public MainMenuView(ClientViewModel clientView) {
            // Must run before BuildMenu, because BuildMenu casts the XAML-created Content to a
            // ListView to reuse its item template.
            InitializeComponent();
            // Runs before the property assignments below, because it creates the controls that
            // ListView, LoginButton and SetEmailBtn are set from.
            BuildMenu();
            ClientView = clientView;
            // Created after BuildMenu but before BindingContext is set, so the "MenuItems" binding
            // sees the filled collection when it resolves.
            MenuItems = new ObservableCollection<MasterPageItem>();
            // Combines the app version string read through Xamarin.Essentials with a support
            // contact; it is read once, here.
            VersionName = $"Версия {AppInfo.VersionString}  support@contact.example";
            ListView = MenuListView;
            LoginButton = IOButton;
            SetEmailBtn = SetEmailButton;
            // Keeps the spinner running for the whole awaited refresh. MainMdp.BalanceRefreshed is
            // called only when the client reports success (true); on false the spinner just stops.
            RefreshBalance = new Command(async () => {
                MainMenuActivityIndicator.IsRunning = true;
                if (await MainMdp.Client.RefreshBalance()) {
                    MainMdp.BalanceRefreshed();
                }
                MainMenuActivityIndicator.IsRunning = false;
            });
            // Does nothing for a client without a token. Otherwise it shows platform-specific help
            // text, and navigates only if the user picks the accept button.
            ShowTopUpPageCommand = new Command(async () => {
                // A null, empty or whitespace-only JwtToken counts as not logged in, so the dialog
                // never opens.
                if (string.IsNullOrWhiteSpace(MainMdp.Client.JwtToken)) {
                    return;
                }
                // Android text explains how to earn and spend coins through tasks, bonuses and
                // referrals; every other platform gets a short pointer to buying coins.
                var text = Device.RuntimePlatform == Device.Android
                    ? "Вы можете получать монеты выполняя задания на страничке \"Заработать монеты\", забирая ежедневные бонусы и приглашая друзей по вашему промокоду. Монеты можно потратить на создание заказов на страничке \"Заказать\"."
                    : "Вы можете приобрести монеты на главной страничке.";

                // DisplayAlert returns true only for the accept button ("Купить монеты"), which
                // asks MainMdp to show the InAppPurchases page with its title.
                if (await DisplayAlert("Монеты", text, "Купить монеты", "Закрыть")) {
                    MainMdp.ChangeDetailRequested(typeof(InAppPurchases), "Пополнение баланса");
                }
            });


            // Each entry pairs a target page type with a MenuOption, a title, a details text and
            // an icon glyph drawn in the given font resource.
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

            // This entry and the next both target VkCreateOfferV2 with MenuOption.CreateOrderPage;
            // they differ in title, icon, font and ExtraColumnWight.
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

            // ExtraColumnWight is set to 20 only on this entry and the next two; the other entries
            // leave it at its default.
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

            // Must come last: it makes every binding path in BuildMenu resolve against this page
            // after all the properties above hold their final values.
            BindingContext = this;
        }

        /// <summary>
        /// Handler for the bell button in the header; asks MainMdp to show the notifications page
        /// titled "Уведомления".
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e) {
            MainMdp.ChangeDetailRequested(typeof(Notifications), "Уведомления");
        }

        private static bool IsRunning = false;

        /// <summary>
        /// The fields below start null. BuildMenu assigns them, so nothing may use them before
        /// BuildMenu has run.
        /// </summary>
        private ListView MenuListView;
        /// <summary>
        /// Red dot drawn over the bell; it starts hidden, and being internal lets other classes in
        /// the assembly show it.
        /// </summary>
        internal BoxView ThereIsNotifHighlight;
        private ActivityIndicator MainMenuActivityIndicator;
        /// <summary>
        /// Footer button that starts hidden; no Clicked handler is attached in this class.
        /// </summary>
        internal Button DailyBonusButton;
        private Button SetEmailButton;
        private Button IOButton;
        /// <summary>
        /// Reads a shared application resource and casts it to Color. The cast throws if the value
        /// stored under the key is not a Color.
        /// </summary>
        private static Color GetResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Replaces the XAML list by one with the XAML item template inside a header and footer.
        /// Header grid: name and email on the dark top rows, with balance and refresh on the
        /// lighter bottom band. Footer: bonus, version, email and login buttons.
        /// </summary>
        private void BuildMenu()
        {
            // Sets iOS safe-area insets so the header is not drawn under the status bar or notch.
            Title = "Меню";
            On<iOS>().SetUseSafeArea(true);

            var fontAwesomeSolid = (string)Application.Current.Resources["FontAwesomeSolid"];

            // Every row is a fixed 45 units high, because uneven rows are turned off. The item
            // template is copied from the XAML list before Content is replaced.
            MenuListView = new ListView
            {
                ItemTemplate = ((ListView)Content).ItemTemplate,
                BackgroundColor = Color.Transparent,
                HasUnevenRows = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 45,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Resolved later, once BindingContext is set to this page at the end of the
            // constructor.
            MenuListView.SetBinding(ListView.ItemsSourceProperty, "MenuItems");
            // SetAppThemeColor takes the light-theme value first and the dark-theme value second;
            // the same order is used throughout this method.
            MenuListView.SetAppThemeColor(ListView.SeparatorColorProperty, GetResourceColor("HintTextColor"), GetResourceColor("DarkWhiteColor"));

            // Three auto-height rows and two equal star columns. Children are placed with (left,
            // right, top, bottom), where right and bottom are exclusive.
            var headerGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Start
            };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var topBackground = new BoxView();
            // In light theme the first hex pair is alpha, so this top band (CC) is more opaque
            // than the bottom band (99).
            topBackground.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex("#CC273944"), GetResourceColor("DarkBackgroundColor"));
            // Spans both columns and rows 0–1, behind the name and email labels.
            headerGrid.Children.Add(topBackground, 0, 2, 0, 2);

            var bottomBackground = new BoxView();
            bottomBackground.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex("#99273944"), GetResourceColor("DarkWhiteColor"));
            // Starts at row 2 and spans two rows, forming the lighter band behind the balance,
            // spinner and refresh icon.
            headerGrid.Children.Add(bottomBackground, 0, 2, 2, 4);

            var nameLabel = new Label
            {
                Margin = new Thickness(10, 10, 0, 5),
                BackgroundColor = Color.Transparent
            };
            nameLabel.SetBinding(Label.TextProperty, "ClientView.Name");
            nameLabel.SetAppThemeColor(Label.TextColorProperty, GetResourceColor("WhiteColor"), GetResourceColor("DarkTextColor"));
            headerGrid.Children.Add(nameLabel, 0, 2, 0, 1);

            var emailLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 5),
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Italic,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // The email's horizontal alignment also comes from the client view model, not from a
            // fixed value.
            emailLabel.SetBinding(Label.HorizontalTextAlignmentProperty, "ClientView.TextAlignment");
            emailLabel.SetBinding(Label.TextProperty, "ClientView.Email");
            emailLabel.SetAppThemeColor(Label.TextColorProperty, GetResourceColor("WhiteColor"), GetResourceColor("DarkTextColor"));
            headerGrid.Children.Add(emailLabel, 0, 2, 1, 2);

            var notificationsButton = new Button
            {
                BackgroundColor = Color.Transparent,
                FontFamily = fontAwesomeSolid,
                FontSize = 24,
                HorizontalOptions = LayoutOptions.End,
                Text = "\uF0F3",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            notificationsButton.Clicked += Button_Clicked;
            notificationsButton.SetAppThemeColor(Button.TextColorProperty, GetResourceColor("WhiteColor"), GetResourceColor("DarkTextColor"));
            // Column 1, rows 0–1: the bell sits at the right end over the same rows as the name
            // and email.
            headerGrid.Children.Add(notificationsButton, 1, 2, 0, 2);

            // Positioned by its right and bottom margins inside the bell's cell. InputTransparent
            // lets taps on the dot fall through to the bell button.
            ThereIsNotifHighlight = new BoxView
            {
                Margin = new Thickness(0, 0, 20, 20),
                CornerRadius = 5,
                HeightRequest = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                InputTransparent = true,
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 10,
                Color = GetResourceColor("DarkRedButtonColor")
            };
            // Added after the bell in the same cell, so the dot is drawn on top of it.
            headerGrid.Children.Add(ThereIsNotifHighlight, 1, 2, 0, 2);

            MainMenuActivityIndicator = new ActivityIndicator
            {
                Margin = new Thickness(0, 5, 20, 0),
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 20
            };
            MainMenuActivityIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, GetResourceColor("TextColor"), GetResourceColor("DarkTextColor"));
            // Placed in the right column of the balance row, where it shows while RefreshBalance
            // is running.
            headerGrid.Children.Add(MainMenuActivityIndicator, 1, 2, 2, 3);

            // Three lines: a "Баланс" caption with an icon, then the bound balance with a coin
            // glyph, then the smaller reserved amount ("В резерве") with its own glyph.
            var balanceText = new FormattedString();
            balanceText.Spans.Add(new Span { FontSize = 14, Text = "Баланс", TextColor = GetResourceColor("HintTextColor") });
            balanceText.Spans.Add(new Span { Text = " " });
            balanceText.Spans.Add(new Span { FontFamily = fontAwesomeSolid, FontSize = 12, Text = "\uF055", TextColor = GetResourceColor("HintTextColor") });
            balanceText.Spans.Add(new Span { Text = Environment.NewLine });

            var inAppBalanceSpan = new Span();
            // Span bindings use paths relative to the page, like the label bindings, because the
            // page is the binding context.
            inAppBalanceSpan.SetBinding(Span.TextProperty, "ClientView.InAppBalance");
            inAppBalanceSpan.SetAppThemeColor(Span.TextColorProperty, GetResourceColor("WhiteColor"), GetResourceColor("DarkTextColor"));
            balanceText.Spans.Add(inAppBalanceSpan);
            balanceText.Spans.Add(new Span { Text = " " });
            balanceText.Spans.Add(new Span { FontFamily = fontAwesomeSolid, FontSize = 10, Text = "\uF51E", TextColor = GetResourceColor("WhiteColor") });
            balanceText.Spans.Add(new Span { Text = Environment.NewLine });
            balanceText.Spans.Add(new Span { FontSize = 10, Text = "В резерве", TextColor = GetResourceColor("HintTextColor") });
            balanceText.Spans.Add(new Span { Text = " " });

            var reservedInAppBalanceSpan = new Span { FontSize = 10, TextColor = GetResourceColor("HintTextColor") };
            reservedInAppBalanceSpan.SetBinding(Span.TextProperty, "ClientView.ReservedInAppBalance");
            balanceText.Spans.Add(reservedInAppBalanceSpan);
            balanceText.Spans.Add(new Span { Text = " " });
            balanceText.Spans.Add(new Span { FontFamily = fontAwesomeSolid, FontSize = 5, Text = "\uF51E", TextColor = GetResourceColor("HintTextColor") });

            var balanceLabel = new Label
            {
                Margin = new Thickness(10),
                BackgroundColor = Color.Transparent,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = GetResourceColor("HintTextColor"),
                VerticalOptions = LayoutOptions.Center,
                FormattedText = balanceText
            };
            // Tapping anywhere on the balance text runs ShowTopUpPageCommand through a binding,
            // not a direct handler.
            var showTopUpPageTap = new TapGestureRecognizer();
            showTopUpPageTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowTopUpPageCommand");
            balanceLabel.GestureRecognizers.Add(showTopUpPageTap);
            // Spans both columns from row 2, so it also lies under the refresh icon added next.
            headerGrid.Children.Add(balanceLabel, 0, 2, 2, 4);

            var refreshBalanceLabel = new Label
            {
                Margin = new Thickness(0, 0, 20, 0),
                BackgroundColor = Color.Transparent,
                FontFamily = fontAwesomeSolid,
                FontSize = 25,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "\uF2F1",
                TextColor = GetResourceColor("WhiteColor"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The refresh icon is added after the balance label in the same rows. Being on top in
            // column 1, it takes taps there that would otherwise reach the balance label.
            var refreshBalanceTap = new TapGestureRecognizer();
            refreshBalanceTap.SetBinding(TapGestureRecognizer.CommandProperty, "RefreshBalance");
            refreshBalanceLabel.GestureRecognizers.Add(refreshBalanceTap);
            headerGrid.Children.Add(refreshBalanceLabel, 1, 2, 2, 4);

            // The header scrolls with the list because it is the ListView header, not a separate
            // element above it.
            MenuListView.Header = headerGrid;

            // Starts hidden and has no handler here. It is the first footer element, so when shown
            // it sits directly below the last menu entry.
            DailyBonusButton = new Button
            {
                Margin = new Thickness(5),
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Text = "забрать ежедневный бонус",
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var versionLabel = new Label
            {
                Margin = new Thickness(10, 15, 10, 0),
                HorizontalOptions = LayoutOptions.Start
            };
            versionLabel.SetBinding(Label.TextProperty, "VersionName");
            versionLabel.SetAppThemeColor(Label.TextColorProperty, GetResourceColor("HeaderColor"), GetResourceColor("DarkHintTextColor"));

            // Assigned to the field that the constructor then exposes as SetEmailBtn; IOButton
            // below becomes LoginButton the same way.
            SetEmailButton = new Button
            {
                Margin = new Thickness(5),
                CornerRadius = 10,
                Text = "Установить email и пароль"
            };

            IOButton = new Button
            {
                Margin = new Thickness(5),
                CornerRadius = 10,
                FontAttributes = FontAttributes.None,
                Text = "Войти"
            };

            // Footer order, top to bottom: daily bonus, version text, email/password button, login
            // button.
            var footerLayout = new StackLayout();
            footerLayout.Children.Add(DailyBonusButton);
            footerLayout.Children.Add(versionLabel);
            footerLayout.Children.Add(SetEmailButton);
            footerLayout.Children.Add(IOButton);

            MenuListView.Footer = footerLayout;

            // Replaces the XAML-created list as the page content. After this, Content is no longer
            // the original XAML ListView.
            Content = MenuListView;
        }

        /// <summary>
        /// Clears the selection whenever the menu leaves the screen. Without this, tapping the
        /// entry that is still selected would raise no new selection change.
        /// </summary>
        protected override void OnDisappearing()
        {
            MenuListView.SelectedItem = null;

            base.OnDisappearing();
        }
    }
}
