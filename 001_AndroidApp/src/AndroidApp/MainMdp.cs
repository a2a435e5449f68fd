/*
 * Runs the app's master-detail shell: the constructor builds the menu and view model, shows a
 * sign-in page as detail, hooks the static Action fields to its handlers and then starts a session
 * restore. Other code drives the shell through those static actions and reads the static Client
 * and VkUser, so state is shared through statics rather than through the instance. After login,
 * the handler fills the view model, opens the home page, and then restores Vk, refreshes the
 * balance, checks the daily bonus, shows a launch message and scans for lost purchases. Logout
 * clears stored state and replaces Client and VkUser. MasterPageItem is a menu entry whose
 * highlight properties raise change notices.
 */
using AndroidApp.PlatformDepended;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using AndroidApp.Controls;
using VkNet.Model;
using VkNet;
using Utils;
using System.Threading.Tasks;

namespace AndroidApp
{
    public class MainMdp : MasterDetailPage
    {
        /// <summary>
        /// The backend's base address that every backend URL is built from; BACKEND_URL sets it at start.
        /// </summary>
        public static string MainUri { get; set; } = "https://service.example/";

        /// <summary>
        /// The four addresses are computed on every read, so they follow any later change to
        /// MainUri, including the BACKEND_URL override set in the constructor.
        /// </summary>
        public static string BASEACCOUNTADDRESS => MainUri + "api/account/";
        public static string BASECHATADDRESS => MainUri + "api/chat/";
        public static string BASEADDRESS => MainUri + "api/userapi/";
        public static string BASE_SUPPORT_ADDRESS => MainUri + "api/support/";

        public const string SERVERERRORMESSAGE = "Произошла ошибка получения данных с сервера. Если у вас стабильное подключение к интернету, скорее всего AnyBoost на техническом обслуживании, попробуйте, пожалуйста, повторить через пару минут." +
                "\n\nЕсли ошибка сохраняется:\n1 - Убедитесь что на вашем устройстве правильно установлены дата и время;\n2 - Попробуйте переподключиться к интернету или к другой сети;\n3 - Обратитесь в поддержку.";
        MainMenuView _masterPage;

        /// <summary>
        /// These static delegates are invoked directly, as in BalanceChanged(), so invoking one
        /// before a constructor has subscribed throws NullReferenceException. Each constructor call
        /// adds its handlers again, so a second MainMdp would make each invocation run the handlers
        /// of both instances.
        /// </summary>
        public static Action BalanceChanged;
        public static Action BalanceRefreshed;
        public static Action LogInStateChanged;
        public static Action LogOutRequested;
        public static string AuthSource { get; set; }
        /// <summary>
        /// Logout assigns a new instance here, so code that reads Client after logout no longer
        /// reaches the old session's object.
        /// </summary>
        public static Client_Xamarin Client{ get; set; }
        public ClientViewModel ClientView { get; set; }

        public static Action<Type, string> ChangeDetailRequested;

        public static VkApi VkUser { get; set; }

        SignInPage StartLoginPage{ get; set; }

        public MainMdp()
        {
            // The trim-and-append keeps exactly one trailing slash: a value ending in "//" or with
            // no slash both end in a single "/", so "api/..." joins cleanly.
            var backendUrl = Environment.GetEnvironmentVariable("BACKEND_URL");
            if (!string.IsNullOrWhiteSpace(backendUrl))
                MainUri = backendUrl.TrimEnd('/') + "/";

            // The view model must exist before MainMenuView, which takes it in its constructor.
            ClientView = new ClientViewModel();
            _masterPage = new MainMenuView(ClientView);
            Master = _masterPage;

            if (Device.RuntimePlatform == Device.iOS)
                Master.IconImageSource = "burger";

            // Client is created before the handlers are subscribed and before ResumeInitial, which
            // calls Client.TryToRestore.
            Client = new Client_Xamarin();

            LogInStateChanged += MainMdp_LogInStateChanged;
            BalanceChanged += MainMdp_BalanceChanged;
            BalanceRefreshed += MainMdp_BalanceRefreshed;
            LogOutRequested += MainMdp_LogOutRequested;
            
            // The page is kept in a property so TryToRestore can turn its activity indicator on
            // and off while the restore runs.
            StartLoginPage = new SignInPage();

            Detail = new NavigationPage(StartLoginPage);
            VkUser = new VkApi();
            // Hidden until login, when it is shown only if the account has no email.
            _masterPage.SetEmailBtn.IsVisible = false;
            _masterPage.ListView.ItemSelected += ListView_ItemSelected;
            _masterPage.LoginButton.Clicked += LoginButton_Clicked;
            _masterPage.SetEmailBtn.Clicked += SetEmailBtn_Clicked;
            IsPresentedChanged += MainMdp_IsPresentedChanged;

            _masterPage.DailyBonusButton.Clicked += DailyBonusButton_Clicked;

            ChangeDetailRequested += MainMdp_ChangeDetailRequested;
            BindingContext = this;

            // ResumeInitial is async void and not awaited, so the constructor returns while the
            // restore is still running.
            ResumeInitial();
        }

        /// <summary>
        /// Fires on every open and close of the menu, but only queries the server when the user is
        /// authorized and the menu is opening. Any error is swallowed, so the highlight keeps its
        /// previous state.
        /// </summary>
        async void MainMdp_IsPresentedChanged(object sender, EventArgs e)// Проверяем есть ли новые уведомления
        {
            try
            {
                if (Client.Authorized && IsPresented)
                {
                    var ThereIsNotifications = await GetNotificationsRequest.IsThereAnyUnreadNotification(Client.JwtToken, MainUri);

                    // Marshalled to the main thread because the await may resume elsewhere.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _masterPage.ThereIsNotifHighlight.IsVisible = ThereIsNotifications;
                    });


                }
            }
            catch
            {
            }
        }

        void MainMdp_BalanceRefreshed() => MainThread.BeginInvokeOnMainThread(()=>
        {
            // "N" uses group separators and two decimals from the current culture, e.g. 1234.5
            // becomes "1,234.50" in an English culture.
            ClientView.InAppBalance = Client.InAppCurrencyBalance.ToString("N");
            ClientView.ReservedInAppBalance = Client.ReservedInAppBalance.ToString("N");
        });

        void SetEmailBtn_Clicked(object sender, EventArgs e)
        {
            ChangeDetailRequested(typeof(SetPassAndEmailPage), "Добавление email и пароля");
            IsPresented = false;
        }

        async void ResumeInitial()
        {
            TryToRestore();
        }

        void MainMdp_ChangeDetailRequested(Type pageType, string title)
        {
            // Only the entry whose TargetType equals pageType stays highlighted. If no entry matches,
            // as with SetPassAndEmailPage, nothing is highlighted.
            foreach (var menuItem in _masterPage.MenuItems)
            {
                if (menuItem.TargetType != pageType && menuItem.IsFrameVisible)
                {
                    menuItem.BackingColor = Color.Transparent;
                    menuItem.IsFrameVisible = false;
                }
                if (menuItem.TargetType == pageType)
                {
                    menuItem.BackingColor = Color.FromHex("#2787F5");
                    menuItem.IsFrameVisible = true;
                }
                IsPresented = false;
            }
            // pageType must be a Page type with a public parameterless constructor, or this line
            // throws. Every call builds a fresh page inside a new NavigationPage, so the previous
            // detail stack is dropped.
            var page = (Page)Activator.CreateInstance(pageType);
            page.Title = title;
            Detail = new NavigationPage(page);
        }

        void MainMdp_LogOutRequested()
        {
            // Stored login and Vk data are forgotten and the view model reset before the statics
            // are replaced. Cookies are then cleared through the platform service, and the sign-in
            // page is shown through the same path as a menu choice.
            Client_Xamarin.ForgetMe();
            VkValidation.ForgetVk();
            ClientView.RestoreDefaults();
            Client = new Client_Xamarin();
            VkUser = new VkApi();
            DependencyService.Get<ICookieCleaner>().ClearCookies();
            _masterPage.LoginButton.IsVisible = true;
            ChangeDetailRequested(typeof(SignInPage), "Вход");

        }

        /// <summary>
        /// The view-model strings are assigned on the main thread once the refresh completes.
        /// </summary>
        async void MainMdp_BalanceChanged()
        {
            await Client.RefreshBalance();
            MainMdp_BalanceRefreshed();
        }

        async void TryToRestore()
        {
            // The indicator spins only for the restore, and LogInStateChanged is raised only when
            // the restore reports success.
            StartLoginPage.ai.IsRunning = true;
            if (await Client.TryToRestore())
                LogInStateChanged();
            StartLoginPage.ai.IsRunning = false;

        }

        /// <summary>
        /// Does nothing when not authorized. Because the outer catch swallows everything, an
        /// exception at any step silently skips all later steps, e.g. a failing Vk restore leaves
        /// the balance unrefreshed and the bonus unchecked.
        /// </summary>
        async void MainMdp_LogInStateChanged()
        {
            try
            {
                if (Client.Authorized)
                {

                    ClientView.Name = Client.Name;
                    ClientView.LastName = Client.LastName;
                    ClientView.Email = Client.Email;
                    ClientView.ReservedInAppBalance = Client.ReservedInAppBalance.ToString("N");
                    ClientView.InAppBalance = Client.InAppCurrencyBalance.ToString("N");
                    _masterPage.LoginButton.IsVisible = false;
                    // Visible only when the email is null, empty or whitespace.
                    _masterPage.SetEmailBtn.IsVisible = string.IsNullOrWhiteSpace(Client.Email);
                    // The UI switches to the home page before the network awaits below, so it
                    // appears without waiting for them.
                    ChangeDetailRequested(typeof(HomePage), "Главная");
                    IsPresented = false;
                    await VkValidation.TryRestoreVk(VkUser, Client);
                    await Client.RefreshBalance();
                    if (await Client.CheckIfDailyBonusAvailable())
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _masterPage.DailyBonusButton.IsVisible = true;
                            });

                    }

                    // This inner try keeps a failed launch-message request from skipping the
                    // balance update and the purchase scan that follow.
                    try
                    {
                        var res = await GetLaunchNotificationRequest.GetLaunchNotification(MainUri, Client.JwtToken, Client.Id, AppInfo.BuildString);
                        if (!string.IsNullOrWhiteSpace(res))
                        {
                            await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Привет!", res));
                        }

                    }
                    catch
                    {

                    }
                    // The RefreshBalance above updates only Client. This call refreshes again and
                    // then writes the formatted strings into the view model.
                    BalanceChanged();


                    // StartNew with an async lambda returns a Task<Task> that is not awaited, so
                    // the scan runs in the background and its errors are swallowed inside.
                    Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            await InAppPurchases.FindAllLostPurchases();

                        }
                        catch
                        {
                        }
                        
                    });

                    



                }
                



            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Selection is cleared on each exit path so the same entry can be chosen again. Clearing
        /// it fires this handler with a null item, which the check below ignores.
        /// </summary>
        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;
            if (item == null)
                return;
            // The Vk entry opens no page from here; only its selection is reset.
            if(item.MenuOption == MenuOption.VkMenu)
            { 
                _masterPage.ListView.SelectedItem = null;
                return;
            }
            // Without login, only the ChatPage and CreateOrderPage entries open; any other entry
            // shows a popup asking the user to log in.
            if (!Client.Authorized && item.MenuOption != MenuOption.ChatPage && item.MenuOption != MenuOption.CreateOrderPage)
            {
                _masterPage.ListView.SelectedItem = null;
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Не авторизован", "Требуется авторизация"));
                return;
            }

           
                
            // The entry's Details text becomes the new page's title.
            ChangeDetailRequested(item.TargetType, item.Details);

            IsPresented = false;
            _masterPage.ListView.SelectedItem = null;
        }

        void LoginButton_Clicked(object sender, EventArgs e)
        {
            ChangeDetailRequested(typeof(SignInPage), "Вход");
            IsPresented = false;

        }

        /// <summary>
        /// The finally block hides the button whether the claim succeeded, returned false or threw,
        /// so it shows again only after the next login check finds a bonus available.
        /// </summary>
        async void DailyBonusButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var result = await Client.DailyBonus();
                if (result)
                {
                    await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Бонус", "Получен бонус за ежедневный вход в приложение!"));
                    BalanceChanged();
                } 


            }
            catch
            {

            }
            finally
            {
                MainThread.BeginInvokeOnMainThread(()=>
                {
                    _masterPage.DailyBonusButton.IsVisible = false;
                });
              
            }
        }
    }

    /// <summary>
    /// Menu entry bound by the menu view. Only BackingColor and IsFrameVisible notify, so later
    /// changes to other properties do not refresh bound views.
    /// </summary>
    public class MasterPageItem : System.ComponentModel.INotifyPropertyChanged
    {
        bool isFrameVisible;

        Color backingColor;

        public string Title { get; set; }

        public string Details { get; set; }

        public string IconSource { get; set; }

        public Type TargetType { get; set; }

        public MenuOption MenuOption { get; set; }

        public object FontFamily { get; set; }

        public Color BackingColor
        {
            get { return backingColor; }
            set
            {
                // Raising only on a real change means the highlight loop notifies just the entries
                // whose state actually flips.
                if (backingColor != value)
                {
                    backingColor = value;
                    OnPropertyChanged(nameof(BackingColor));
                }
            }
        }

        public int ExtraColumnWight { get; set; }

        public bool IsFrameVisible
        {
            get { return isFrameVisible; }
            set
            {
                if (isFrameVisible != value)
                {
                    isFrameVisible = value;
                    OnPropertyChanged(nameof(IsFrameVisible));
                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string prop = "")
        {
            // The null check keeps a raise with no subscribers from throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            }
        }

    }

    /// <summary>
    /// Plain data holder with no change notification, so edits after binding do not update views.
    /// </summary>
    public class NotificationViewModel
    {
        public string Title { get; set; }

        public string Detail { get; set; }

        public string Text { get; set; }

        public long Id { get; set; }
    }

}
