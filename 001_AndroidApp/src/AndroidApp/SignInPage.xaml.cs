/*
 * Lets the user sign in either through VK in a web popup or through Apple, and binds the page to
 * itself so XAML can reach its commands and flags. The VK path clears cookies, fetches an auth URL
 * from the server and opens it in an AuthorizePage popup. The page then watches that popup's
 * navigation until a URL carrying access_token appears, and exchanges it for a client through
 * VkValidation. The Apple path runs one attempt at a time under a semaphore. Both paths toggle the
 * shared activity indicator and raise MainMdp.LogInStateChanged when sign-in succeeds.
 */
using Helpers;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using VkNet;
using VkNet.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FontAwesome;
using Rg.Plugins.Popup.Services;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using AndroidApp.PlatformDepended;
using AndroidApp.Controls;
using Device = Xamarin.Forms.Device;
using System.ComponentModel;

namespace AndroidApp
{
    [DesignTimeVisible(false)]
    public partial class SignInPage : ContentPage
    {
        public ActivityIndicator ai { get; set; }
        public ICommand SecondarySigningPageRequested { get; set; }
        /// <summary>
        /// Reports false when no IAppleSignInService implementation was registered, since the field
        /// is then null.
        /// </summary>
        public bool IsAppleSignInAvailable => appleSignInService?.IsAvailable ?? false;

        IAppleSignInService appleSignInService;
        public ICommand LinkToPrivacyPolicy { get; set; }
        public SignInPage()
        {
            InitializeComponent();
            appleSignInService = DependencyService.Get<IAppleSignInService>();

            ai = indicator;

            // Commands are assigned before BindingContext is set, so bindings read them already
            // filled.
            SecondarySigningPageRequested = new Command(async () => { await SecondarySigningPageRequest(); });

            LinkToPrivacyPolicy = new Command(async () =>
            {
                AuthorizePage page = new AuthorizePage(MainMdp.MainUri + "api/account/PrivacyPolicy/",false);
                await PopupNavigation.Instance.PushAsync(page, true);
            });

            BindingContext = this;



        }
        private AuthorizePage _authorizePage { get; set; } = null;

        private async Task VkSignInRequestedAsync()
        {
            // The web sign-in starts with no cookies left from an earlier session.
            DependencyService.Get<ICookieCleaner>().ClearCookies();

            string authString = string.Empty;

            // The indicator is touched on the main thread, and authString is filled inside the
            // closure and read only after the await completes.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                ai.IsRunning = true;
                authString = await Helper.GetAuthVkSource(MainMdp.MainUri);
                ai.IsRunning = false;
            });

            // A null, empty or blank result counts as a server failure, so an explanatory popup is
            // shown and no auth page opens.
            if (string.IsNullOrWhiteSpace(authString))
            {
                await PopupNavigation.Instance.PushAsync(new AndroidApp.Controls.DisplayAlertPopUpPage("Что-то не так", $"Произошла ошибка получения данных с сервера. Если у вас стабильное подключение к интернету, скорее всего RennoRio на техническом обслуживании, попробуйте, пожалуйста, повторить через пару минут.\n\nЕсли ошибка сохраняется:\n1 - Убедитесь что на вашем устройстве правильно установлены дата и время;\n2 - Попробуйте переподключиться к интернету или к другой сети;\n3 - Обратитесь в поддержку."), true);
                return;
            }

            AuthorizePage authorizePage = new AuthorizePage(authString, true);
            await PopupNavigation.Instance.PushAsync(authorizePage, true);

            // Each attempt builds a new AuthorizePage, so this handler is attached once per page.
            authorizePage.WebView.Navigating += WebView_Navigating1;
        }

        private async void WebView_Navigating1(object sender, WebNavigatingEventArgs e)
        {
            // Only a navigation whose URL contains access_token is handled; every other navigation
            // loads normally.
            if (e.Url.Contains("access_token"))
            {
                // Navigation is cancelled so the redirect is not loaded, and all popups close
                // before the token exchange starts.
                e.Cancel = true;
                await PopupNavigation.Instance.PopAllAsync(true);
                try
                {
                    ai.IsRunning = true;

                    // MainMdp.Client is replaced by whatever client the VK exchange returns.
                    MainMdp.Client = await VkValidation.SignInToRennoRioWithVk(e.Url, MainMdp.Client, MainMdp.VkUser);

                    // Success means a non-blank JwtToken; without one, nothing is raised, saved or
                    // shown.
                    if (!string.IsNullOrWhiteSpace(MainMdp.Client.JwtToken))
                    {
                        MainMdp.LogInStateChanged.Invoke();

                        MainMdp.Client.WriteUserInfoOnDisk();
                    }
                }
                catch (Exception ex)
                {
                    // The raw exception message is shown so the user can pass it on to support.
                    await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Что-то не так", $"Пожалуйста, отправьте нам в поддержку скриншот этого сообщения:\n\n{ex.Message}"), true);
                }
                finally
                {
                    ai.IsRunning = false;
                }
            }
        }
        private async Task SecondarySigningPageRequest()
        {
            await Navigation.PushAsync(new SecondarySigningPage(), true);
        }
        private async void SignInViaVkRequested_Clicked(object sender, EventArgs e)
        {
            await VkSignInRequestedAsync();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var page = new VkTaskBrowser("https://rennorio.app/WhyRennoRio/") { Title = "Почему RennoRio?" };
            await Navigation.PushAsync(page);
        }

        private async void AppleSignInButton_Clicked(object sender, EventArgs e)
        {
            // With a single slot, a second tap waits until the running Apple attempt has finished.
            await ss.WaitAsync();
            try
            {
                ai.IsRunning = true;
                var account = await appleSignInService.SignInAsync();
                // A null account ends the attempt quietly, with no message.
                if (account != null)
                {
                    var registrationResult = await MainMdp.Client.LogInWithApple(account);
                    if (registrationResult)
                    {
                        MainMdp.LogInStateChanged.Invoke();
                    }
                    else
                    {
                        await DisplayAlert("Авторизация", "Не удалось авторизоваться через Apple. Пожалуйста, обратитесь в поддержку", "Хорошо!");
                    }
                }
            }
            catch
            {
                // Any exception, whether from the Apple service or from the server login, shows
                // the same message as a rejected login.
                await DisplayAlert("Авторизация", "Не удалось авторизоваться через Apple. Пожалуйста, обратитесь в поддержку", "Хорошо!");
            }
            finally
            {
                ai.IsRunning = false;
                // Releasing in finally keeps later taps from waiting forever after a failure.
                ss.Release();
            }
        }
        SemaphoreSlim ss = new SemaphoreSlim(1, 1);
    }
}
