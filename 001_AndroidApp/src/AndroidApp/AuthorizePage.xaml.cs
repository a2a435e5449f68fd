/*
 * A popup page that hosts a WebView, shows a loading indicator while the WebView navigates, and
 * offers a command that opens a fixed link in the system browser. The constructor wires the
 * WebView's navigation events to the indicator and makes the page its own binding context, so the
 * XAML binds to its properties and command. Tapping the close button or the background pops every
 * popup on the stack.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorizePage : PopupPage
    {
        public WebView WebView { get; set; }
        public string AuthSource { get; set; }
        public bool IsHowItWorksVisible { get; set; }

        public Command WhyRennoRioCommand { get; set; }

        public AuthorizePage(string authSource, bool isAuthorization = false)
        {
            InitializeComponent();

            AuthSource = authSource;
            WebView = WV;
            WebView.Navigating += WebView_Navigating;
            WebView.Navigated += WebView_Navigated;
            // On iOS, IsHowItWorksVisible keeps its default of false whatever isAuthorization is.
            if(Device.RuntimePlatform != Device.iOS)
            {
                IsHowItWorksVisible = isAuthorization;
            }

            WhyRennoRioCommand = new Command(async () =>
            {
                try
                {
                    await OpenLinkInBrowser("https://app.example/whyapp#SignInWithVk");
                }
                catch(Exception ex)
                {

                }
            });

            // These auto-properties raise no change notification, so this runs last, after all of
            // them are set; values assigned afterwards would not reach the bindings.
            BindingContext = this;
        }

        void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            LoadingIndicator.IsRunning = false;
        }
        void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            LoadingIndicator.IsRunning = true;
        }

        public Task OpenLinkInBrowser(string url, BrowserLaunchOptions browserLaunchOptions = null)
        {

            // The returned task completes once the browser launch awaited inside the main-thread
            // call has finished.
            return MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Default styling applies only when the caller passed no options and application
                // resources exist; otherwise the given options, or null, are passed through.
                if (Application.Current?.Resources != null && browserLaunchOptions == null)
                {
                    browserLaunchOptions = new BrowserLaunchOptions
                    {
                        PreferredControlColor = Color.Black,
                        PreferredToolbarColor = Color.White,
                        Flags = BrowserLaunchFlags.PresentAsFormSheet
                    };
                }

                await Browser.OpenAsync(url, browserLaunchOptions);
            });
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
        }

        protected override async Task OnDisappearingAnimationBeginAsync()
        {
        }
        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        protected override bool OnBackgroundClicked()
        {
            CloseAllPopup();
            // Returning false stops the plugin from closing this popup on its own, leaving closing
            // to CloseAllPopup.
            return false;
        }

        /// <summary>
        /// Because this is async void, callers cannot await the animated pop.
        /// </summary>
        async void CloseAllPopup()
        {
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
