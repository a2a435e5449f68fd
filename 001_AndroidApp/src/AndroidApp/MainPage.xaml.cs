/*
 * Shows the web scan terminal in a WebView with loading and error overlays. On appearing, it makes
 * sure a server and port are stored in Preferences, asking through ServerInputPopup when either is
 * blank, and then loads that server's page. Each navigation hides the view behind the loading
 * overlay. The page is shown only when the load succeeds and the document has an app-version meta
 * tag; otherwise a failure flag is set and the error overlay is shown. A static reference to the
 * latest instance lets Android pause and resume reach the page's JavaScript.
 */
using CommunityToolkit.Maui.Views;

namespace AndroidApp
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// While true, webView_Navigating cancels every navigation. Only UpdateWebView clears it,
        /// and that runs on appearing, retry or settings.
        /// </summary>
        private bool navigationFailed = false;
        /// <summary>
        /// Replaced by each new page, so the static notifiers reach the latest one. While it is
        /// null, notifications are dropped.
        /// </summary>
        private static MainPage? _instance;

        public MainPage()
        {
            InitializeComponent();
            _instance = this;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Make sure we have server / port.
            if (!await EnsureServerAndPortAsync(false))
            {
                return;
            }

            UpdateWebView();
        }

        public static void NotifyAppMinimized()
        {
            _instance?.OnAppMinimized();
        }

        public static void NotifyAppActivated()
        {
            _instance?.OnAppActivated();
        }

        protected async Task OnAppMinimized()
        {
            try
        {
                await webView.EvaluateJavaScriptAsync("OnAppMinimized()");
            }
            catch { }
        }
        
        protected async Task OnAppActivated()
        {
            try
            {
                await webView.EvaluateJavaScriptAsync("OnAppActivated()");
            }
            catch { }
        }

        /// <summary>
        /// Ensure we have a valid server and port configured.
        /// If missing or forcePopup is true, show the popup.
        /// Returns true once the configuration has been handled.
        /// </summary>
        private async Task<bool> EnsureServerAndPortAsync(bool forcePopup = false)
        {
            var (server, port) = GetPreferences();

            // Whitespace-only values count as missing, so a port of " " also brings up the popup.
            if (forcePopup || string.IsNullOrWhiteSpace(server) || string.IsNullOrWhiteSpace(port))
            {
                var (newServer, newPort) = await ShowConfigPopupAsync(server, port);
                server = newServer;
                port = newPort;
                // ServerInputPopup closes itself only once both fields are non-blank, so the
                // values saved here come from a successful OK.
                SetPreferences(server, port);
            }

            return true;
        }

        protected (string Server, string Port) GetPreferences()
        {
            string server = string.Empty;
            string port = string.Empty;

            try
            {
                // If reading fails, both values stay empty, and the caller treats that as missing
                // settings.
                server = Preferences.Get("server", string.Empty);
                port = Preferences.Get("port", string.Empty);
            }
            catch { }

            return (server, port);
        }

        protected void SetPreferences(string server, string port)
        {
            try
            {
                Preferences.Set("server", server);
                Preferences.Set("port", port);
            }
            catch { }
        }

        protected async Task<(string Server, string Port)> ShowConfigPopupAsync(string server, string port)
        {
            var popup = new Views.ServerInputPopup(server, port);
            await this.ShowPopupAsync(popup);
            return (popup.Server, popup.Port);
        }

        private void UpdateWebView()
        {
            navigationFailed = false;
            HideErrorOverlay();
            ShowLoadingOverlay();

            // Read from Preferences and build the URL
            string server = Preferences.Get("server", string.Empty);
            string port = Preferences.Get("port", string.Empty);
            
            // A new GUID in nocache makes each URL different, so every load, retries included,
            // skips any cached copy of the page.
            var url = $"http://{server}:{port}/scan-terminal?nocache={Guid.NewGuid()}";
            
            MainThread.BeginInvokeOnMainThread(() =>
            {
                webView.Source = new Uri(url);
            });
        }

        private void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (navigationFailed)
            {
                e.Cancel = true;
                return;
            }
            
            // The WebView stays transparent behind the loading overlay until webView_Navigated
            // accepts the page.
            webView.Opacity = 0;
            ShowLoadingOverlay();
        }

        private async void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Blank-page navigations are ignored, so they neither show the view nor mark a
            // failure.
            if (e.Url == "about:blank")
            {
                return;
            }

            // A successful load is accepted only if CheckNavigationSuccess also finds the app's
            // marker. Otherwise the same error path as a failed load runs.
            bool success = e.Result == WebNavigationResult.Success;

            if (success)
            {
                // Additional check for the web app
                var isValidApp = await CheckNavigationSuccess();
                if (isValidApp)
                {
                    navigationFailed = false;
                    webView.Opacity = 100;
                    HideLoadingOverlay();
                }
                else
                {
                    navigationFailed = true;
                    ShowErrorOverlay();
                }
            }
            else
            {
                navigationFailed = true;
                ShowErrorOverlay();
            }
        }

        /// <summary>
        /// Check if the navigation was successful and the web app renders.
        /// </summary>
        private async Task<bool> CheckNavigationSuccess()
        {
            // The script returns the meta tag's content, or 'found' when the tag exists with empty
            // content, or an empty string when the tag is absent. Any non-blank result therefore
            // means the tag is present.
            try
            {
                // Check for app-version meta
                string script = @"
                (function() {
                    var meta = document.querySelector('meta[name=""app-version""]');
                    return meta ? meta.getAttribute('content') || 'found' : '';
                })();
            ";

                var result = await webView.EvaluateJavaScriptAsync(script);
                return !string.IsNullOrWhiteSpace(result);
            }
            catch (Exception)
            {
                // if evaluation fails, assume error
                return false;
            }
        }

        private void ShowLoadingOverlay()
        {
            LoadingOverlay.IsVisible = true;
        }

        private void HideLoadingOverlay()
        {
            LoadingOverlay.IsVisible = false;
        }

        private void ShowErrorOverlay()
        {
            ErrorOverlay.IsVisible = true;
        }

        private void HideErrorOverlay()
        {
            ErrorOverlay.IsVisible = false;
        }

        private void OnRetryClicked(object? sender, EventArgs e)
        {
            UpdateWebView();
        }

        /// <summary>
        /// Forces the popup even when settings already exist, then reloads with the values that
        /// were saved.
        /// </summary>
        private async void OnSettingsClicked(object? sender, EventArgs e)
        {
            if (await EnsureServerAndPortAsync(true))
            {
                UpdateWebView();
            }
        }
    }
}
