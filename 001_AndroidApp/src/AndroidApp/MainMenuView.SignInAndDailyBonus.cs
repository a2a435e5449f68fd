/*
 * Drives the main menu's sign-in button and daily-bonus button when the page appears. OnAppearing
 * sets the button's state and label from AppHandler.Client and its authentication type, and starts
 * a log-out for anonymous or tokenless sessions. Then, while DailyBonusChecked is false, it asks
 * UpdateDailyBonusState to refresh the bonus button if enough minutes have passed since the last
 * recorded check.
 */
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

        public MainMenuView()
        {
            This = this;

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            On<Xamarin.Forms.PlatformConfiguration.Android>().EnableSwipeNavigation();
            On<iOS>().SetUseSafeArea(true);

            BindingContext = new MainMenuViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // With no client there is nothing to sign in or out, so the button is disabled and its
            // label is left unchanged.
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
                    // An anonymous session is ended and the button is offered as sign-in
                    // ("Войти"); a token with any other authentication type leaves the button
                    // untouched.
                    AppHandler.StartLogOut();
                    IOButton.IsEnabled = true;

                    IOButton.Text = "Войти";
                }
            }
            else
            {
                // A client with no token is also logged out and offered sign-in.
                AppHandler.StartLogOut();
                IOButton.IsEnabled = true;

                IOButton.Text = "Войти";
            }

            // The flag is set after the attempt whatever its outcome, so later appearances skip
            // the check while it stays true.
            if (!DailyBonusChecked)
            {
                // Example: if the constant is 60 and the last check was 30 minutes ago, 30 minutes
                // is not greater than 60, so no request is made.
                if (DateTime.Now - ActiveView.LatestReceivedDailyBonusCheckTime > TimeSpan.FromMinutes(DTO.Constants.DAILY_BONUS_SUBSEQUENT_REQUESTS_INTERVAL))
                {
                    if (await UpdateDailyBonusState())
                    {
                    }
                    else
                    {
                        // A false result, which also occurs when there is no client or token,
                        // shows the communication error alert with an empty title.
                        AppHandler.ShowOpinionAlert("", AppHandler.CommunicationErrorReply);
                    }
                }

                DailyBonusChecked = true;
            }
        }

        private async Task<bool> UpdateDailyBonusState()
        {
            // Hidden first so the button appears only when this call confirms a bonus; any failure
            // leaves it hidden.
            DailyBonusButton.IsVisible = false;

            if ((AppHandler.Client != null) && (AppHandler.Client.Token != null))
            {
                try
                {
                    var DailyBonusGetResult = await AppHandler.Client.DailyBonusGet();

                    // All three must hold: a non-null result, a true Value and DailyBonusExists on
                    // the client.
                    if ((DailyBonusGetResult != null) && (DailyBonusGetResult.Value) && AppHandler.Client.DailyBonusExists)
                    {
                        DailyBonusButton.IsVisible = true;
                    }

                    // True means the request succeeded, even when no bonus is available.
                    return true;
                }
                catch (Exception e)
                {
                    // After logging, control leaves the catch, reaches the second warning below
                    // and returns false.
                    Logger.TraceEvent(System.Diagnostics.TraceEventType.Warning, $"GeneratedException in {GetType().FullName}.UpdateBalance(): {AppHandler.AnalyzeExceptionMessage(e.Message)}");
                }
            }

            Logger.TraceEvent(System.Diagnostics.TraceEventType.Warning, $"GeneratedException in {GetType().FullName}.UpdateBalance()");

            return false;
        }

    }
}
