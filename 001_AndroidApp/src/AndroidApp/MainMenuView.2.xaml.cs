using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace AndroidApp
{
    using System;
    using Rg.Plugins.Popup.Services;
    using System.Threading.Tasks;

    using Xamarin.Forms;

    using DataTransferObjectsLib;
    using DTO = DataTransferObjectsLib.DataTransferObjects;

    using Utils;

    public partial class MainMenuView : ContentPage
    {
        private static bool IsRunning = false;

        private ListView MenuListView;
        private BoxView ThereIsNotifHighlight;
        private ActivityIndicator MainMenuActivityIndicator;
        private Button DailyBonusButton;
        private Button SetEmailButton;
        private Button IOButton;

        /// <summary>
        /// Keeps this page instance in This. A menu page constructed later replaces it.
        /// </summary>
        public MainMenuView()
        {
            This = this;

            // Builds every control in code. OnAppearing reads IOButton and DailyBonusButton, so
            // this call must stay in the constructor.
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            On<Xamarin.Forms.PlatformConfiguration.Android>().EnableSwipeNavigation();
            On<iOS>().SetUseSafeArea(true);

            // Set after the controls exist. Binding paths such as "ClientView.Name", "MenuItems"
            // and "RefreshBalance" resolve against this view model.
            BindingContext = new MainMenuViewModel();
        }

        /// <summary>
        /// The cast throws if the key is missing from the application resources or holds a
        /// non-Color value.
        /// </summary>
        private static Color GetResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Header grid: name and email on the dark top rows, with balance and refresh on the
        /// lighter bottom band. Footer: bonus, version, email and login buttons.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Меню";
            On<iOS>().SetUseSafeArea(true);

            var fontAwesomeSolid = (string)Application.Current.Resources["FontAwesomeSolid"];

            MenuListView = new ListView
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 45,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            MenuListView.SetBinding(ListView.ItemsSourceProperty, "MenuItems");
            MenuListView.SetAppThemeColor(ListView.SeparatorColorProperty, GetResourceColor("HintTextColor"), GetResourceColor("DarkWhiteColor"));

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
            topBackground.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex("#CC273944"), GetResourceColor("DarkBackgroundColor"));
            headerGrid.Children.Add(topBackground, 0, 2, 0, 2);

            var bottomBackground = new BoxView();
            bottomBackground.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex("#99273944"), GetResourceColor("DarkWhiteColor"));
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
            headerGrid.Children.Add(notificationsButton, 1, 2, 0, 2);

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
            headerGrid.Children.Add(ThereIsNotifHighlight, 1, 2, 0, 2);

            MainMenuActivityIndicator = new ActivityIndicator
            {
                Margin = new Thickness(0, 5, 20, 0),
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 20
            };
            MainMenuActivityIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, GetResourceColor("TextColor"), GetResourceColor("DarkTextColor"));
            headerGrid.Children.Add(MainMenuActivityIndicator, 1, 2, 2, 3);

            var balanceText = new FormattedString();
            balanceText.Spans.Add(new Span { FontSize = 14, Text = "Баланс", TextColor = GetResourceColor("HintTextColor") });
            balanceText.Spans.Add(new Span { Text = " " });
            balanceText.Spans.Add(new Span { FontFamily = fontAwesomeSolid, FontSize = 12, Text = "\uF055", TextColor = GetResourceColor("HintTextColor") });
            balanceText.Spans.Add(new Span { Text = Environment.NewLine });

            var inAppBalanceSpan = new Span();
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
            var showTopUpPageTap = new TapGestureRecognizer();
            showTopUpPageTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowTopUpPageCommand");
            balanceLabel.GestureRecognizers.Add(showTopUpPageTap);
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
            var refreshBalanceTap = new TapGestureRecognizer();
            refreshBalanceTap.SetBinding(TapGestureRecognizer.CommandProperty, "RefreshBalance");
            refreshBalanceLabel.GestureRecognizers.Add(refreshBalanceTap);
            headerGrid.Children.Add(refreshBalanceLabel, 1, 2, 2, 4);

            MenuListView.Header = headerGrid;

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

            var footerLayout = new StackLayout();
            footerLayout.Children.Add(DailyBonusButton);
            footerLayout.Children.Add(versionLabel);
            footerLayout.Children.Add(SetEmailButton);
            footerLayout.Children.Add(IOButton);

            MenuListView.Footer = footerLayout;

            Content = MenuListView;
        }

        /// <summary>
        /// Login state drives the button. With no client it is disabled. A logged-in token offers
        /// "Выйти". An anonymous session or a missing token is logged out and offered "Войти".
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (AppHandler.Client == null)
            {
                IOButton.IsEnabled = false;
            }
            else if ((AppHandler.Client != null) && (AppHandler.Client.Token != null))
            {
                if (AppHandler.Client.AuthenticationType == DTO.AuthenticationType.Login)
                {
                    IOButton.IsEnabled = true;
                    IOButton.Text = "Выйти";
                }
                else if (AppHandler.Client.AuthenticationType == DTO.AuthenticationType.AnonymousSessionStart)
                {
                    AppHandler.StartLogOut();
                    IOButton.IsEnabled = true;

                    IOButton.Text = "Войти";
                }
            }
            else
            {
                AppHandler.StartLogOut();
                IOButton.IsEnabled = true;

                IOButton.Text = "Войти";
            }

            // Runs once per DailyBonusChecked reset. The flag is set even when the request fails
            // or is skipped.
            if (!DailyBonusChecked)
            {
                // For example, with an interval of 60 minutes and a last check 30 minutes ago, no
                // request is sent. DateTime.Now is local time.
                if (DateTime.Now - ActiveView.LatestReceivedDailyBonusCheckTime > TimeSpan.FromMinutes(DTO.Constants.DAILY_BONUS_SUBSEQUENT_REQUESTS_INTERVAL))
                {
                    if (await UpdateDailyBonusState())
                    {
                    }
                    else
                    {
                        AppHandler.ShowOpinionAlert("", AppHandler.CommunicationErrorReply);
                    }
                }

                DailyBonusChecked = true;
            }
        }

        /// <summary>
        /// Returns true when the request completed, even if there is no bonus. Returns false with
        /// no client or token, or on an exception.
        /// </summary>
        private async Task<bool> UpdateDailyBonusState()
        {
            // Hidden first, so the button shows only when the server says yes and DailyBonusExists
            // is set.
            DailyBonusButton.IsVisible = false;

            if ((AppHandler.Client != null) && (AppHandler.Client.Token != null))
            {
                try
                {
                    var DailyBonusGetResult = await AppHandler.Client.DailyBonusGet();

                    if ((DailyBonusGetResult != null) && (DailyBonusGetResult.Value) && AppHandler.Client.DailyBonusExists)
                    {
                        DailyBonusButton.IsVisible = true;
                    }

                    return true;
                }
                catch (Exception e)
                {
                    Logger.TraceEvent(System.Diagnostics.TraceEventType.Warning, $"GeneratedException in {GetType().FullName}.UpdateBalance(): {AppHandler.AnalyzeExceptionMessage(e.Message)}");
                }
            }

            // Reached both after a caught exception and when there is no client or token, so both
            // log this line.
            Logger.TraceEvent(System.Diagnostics.TraceEventType.Warning, $"GeneratedException in {GetType().FullName}.UpdateBalance()");

            return false;
        }

        protected override void OnDisappearing()
        {
            // ListView raises ItemSelected only on change. Clearing lets the same item be tapped
            // again on return.
            MenuListView.SelectedItem = null;

            base.OnDisappearing();
        }
    }
}
