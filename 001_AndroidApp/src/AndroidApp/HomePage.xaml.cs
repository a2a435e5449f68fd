/*
 * Shows the signed-in client's name, balances and referral code, and offers tiles, promo-code
 * actions and rewarded video ads. A static background loop asks the server each minute whether an
 * ad may be offered, and if so loads one. While the page is visible, ad events show or hide the
 * watch button. Balance, ad and promo-code actions update the shared MainMdp.Client and then copy
 * its fields into ClientView through UpdateClientViewModelOnMainPage.
 * UpdateClientViewModelOnMainPage also stops the refresh spinner and re-checks whether the
 * promo-code button should be shown.
 */
using AndroidApp.Pages;
using Helpers;
using Library;
using MarcTron.Plugin;
using MarcTron.Plugin.CustomEventArgs;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// These commands are bound from the XAML, which resolves them because the constructor sets
        /// BindingContext to this page.
        /// </summary>
        public System.Windows.Input.ICommand SetCustomUniqueIdCommand { get; set; }
        public System.Windows.Input.ICommand RefreshBalanceCommand { get; set; }

        public System.Windows.Input.ICommand WhatIsReserved { get; set; }

        /// <summary>
        /// Runs once for the type, before the first HomePage is created, so only one polling loop
        /// is started however many pages are built.
        /// </summary>
        static HomePage()
        {
            // Emulators and simulators get no ads at all.
            if (DeviceInfo.DeviceType != DeviceType.Physical)
                return;
            if (Device.RuntimePlatform != Device.iOS)
                Task.Run(async () =>
                {
                    while (true)
                    {
                        try
                        {
                            // The server decides whether a rewarded ad may be offered now; loading
                            // is tried only when it answers true.
                            if (await IsRewardedAdAvailableRequest.IsRewardedAdAvailable(MainMdp.Client.Id, MainMdp.Client.JwtToken, MainMdp.MainUri))
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    // An ad is requested only if none is loaded yet, so an
                                    // unwatched ad is not requested again every minute.
                                    if (!MarcTron.Plugin.CrossMTAdmob.Current.IsRewardedVideoLoaded() && MainMdp.Client != null && !string.IsNullOrWhiteSpace(MainMdp.Client.Id))
                                    {
                                        var opts = new MarcTron.Plugin.MTRewardedAdOptions
                                        {
                                            UserId = MainMdp.Client.Id
                                        };
                                        // A successful load raises OnRewardedVideoAdLoaded, which
                                        // reveals the watch button if the page is subscribed at
                                        // that moment.
                                        CrossMTAdmob.Current.LoadRewardedVideo("ADMOB_REWARDED_AD_UNIT_ID", opts);
                                    }
                                });
                        }
                        catch
                        { }
                        finally
                        {
                            // The delay sits in finally, so every pass waits one minute, whether
                            // the check succeeded, returned false or threw.
                            await Task.Delay(TimeSpan.FromMinutes(1));
                        }

                    }

                });
        }

        public HomePage()
        {
            InitializeComponent();

            // ClientView must exist before the next call, which writes into its properties.
            ClientView = new ClientViewModel();
            UpdateClientViewModelOnMainPage();

            // Turns the spinner on, asks the client to refresh its balance, and raises
            // BalanceRefreshed only when that succeeds. The spinner is turned off by
            // UpdateClientViewModelOnMainPage at the end.
            RefreshBalanceCommand = new Command(() => MainThread.BeginInvokeOnMainThread(async () =>
            {
                RefreshingIndicator.IsRunning = true;

                var res = await MainMdp.Client.RefreshBalance();

                if (res)
                    MainMdp.BalanceRefreshed.Invoke();

                // Runs whether or not the balance refresh succeeded.
                await InAppPurchases.FindAllLostPurchases();

                UpdateClientViewModelOnMainPage();

            }));

            WhatIsReserved = new Command(async () =>
            {
                await DisplayAlert("Резерв", "Зарезервированные монеты - это монеты, зарезервированные под ваши активные заказы. Вы можете в любое время отменить активные заказы и получить непотраченную часть монет обратно на баланс.", "Ок!");
            });

            SetCustomUniqueIdCommand = new Command(() =>
            {
                SetCustomUniqueId();
            });

            // The first tile opens VkGetTaskDone with OfferType.None. Each of the other tiles
            // opens VkCreateTask with its own OfferType.
            MenuItemsFlexLayout.Children.Add(new Controls.MenuTile("Заработать монеты", "\uf51e", typeof(VkGetTaskDone), MainMdp.Client, OfferType.None, true, "#F7B906"));
            MenuItemsFlexLayout.Children.Add(new Controls.MenuTile("Лайки", "\uF004", typeof(VkCreateTask), MainMdp.Client, OfferType.Like, true, "#D80027"));
            MenuItemsFlexLayout.Children.Add(new Controls.MenuTile("Друзья", "\uF500", typeof(VkCreateTask), MainMdp.Client, OfferType.Friend, true, "#4044FC"));
            MenuItemsFlexLayout.Children.Add(new Controls.MenuTile("Подписчики", "\uF0C0", typeof(VkCreateTask), MainMdp.Client, OfferType.Group, true, "#2787F5"));
            MenuItemsFlexLayout.Children.Add(new Controls.MenuTile("Репосты", "\uF064", typeof(VkCreateTask), MainMdp.Client, OfferType.Repost, true, "#8D5DEC"));
            MenuItemsFlexLayout.Children.Add(new Controls.MenuTile("Комментарии", "\uF075", typeof(VkCreateTask), MainMdp.Client, OfferType.Comment, true, "#522BEB"));

            // Set last, after the commands and ClientView exist, so the XAML bindings find them.
            BindingContext = this;
        }
        /// <summary>
        /// Ad handlers are attached on appearing and removed on disappearing. This keeps one
        /// subscription per visible period and stops a hidden page from changing its button.
        /// </summary>
        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform != Device.iOS)
                SetEvents();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform != Device.iOS)
                DisableEvents();
            base.OnDisappearing();
        }

        /// <summary>
        /// Must remove exactly the handlers SetEvents adds; a handler left attached would stay
        /// subscribed to the shared plugin instance.
        /// </summary>
        private void DisableEvents()
        {
            CrossMTAdmob.Current.OnRewardedVideoAdLoaded -= Current_OnRewardedVideoAdLoaded;
            CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad -= Current_OnRewardedVideoAdFailedToLoad;
            CrossMTAdmob.Current.OnRewardedVideoAdCompleted -= Current_OnRewardedVideoAdCompleted;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;
            CrossMTAdmob.Current.OnRewardedVideoAdLeftApplication -= Current_OnRewardedVideoAdLeftApplication;
        }

        private void SetEvents()
        {
            CrossMTAdmob.Current.OnRewardedVideoAdLoaded += Current_OnRewardedVideoAdLoaded;
            CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad += Current_OnRewardedVideoAdFailedToLoad;
            CrossMTAdmob.Current.OnRewardedVideoAdCompleted += Current_OnRewardedVideoAdCompleted;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;
            CrossMTAdmob.Current.OnRewardedVideoAdLeftApplication += Current_OnRewardedVideoAdLeftApplication;


            // An ad may have loaded while the page was hidden and its Loaded event was missed.
            // This check covers that case.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (CrossMTAdmob.Current.IsRewardedVideoLoaded() && MainMdp.Client != null && !string.IsNullOrWhiteSpace(MainMdp.Client.Id))
                    RewardedAdShowButton.IsVisible = true;
            });

        }

        /// <summary>
        /// The ad is treated as used once the user leaves the app through it, so the button is
        /// hidden.
        /// </summary>
        private void Current_OnRewardedVideoAdLeftApplication(object sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                RewardedAdShowButton.IsVisible = false;
            });
        }

        private void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                RewardedAdShowButton.IsVisible = false;
            });
        }

        /// <summary>
        /// The balance is re-read from the server after a completed view. The view model is updated
        /// even if the refresh failed.
        /// </summary>
        private async void Current_OnRewardedVideoAdCompleted(object sender, EventArgs e)
        {
            var res = await MainMdp.Client.RefreshBalance();

            if (res)
                MainMdp.BalanceRefreshed.Invoke();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                UpdateClientViewModelOnMainPage();
            });
        }

        private void Current_OnRewardedVideoAdFailedToLoad(object sender, MTEventArgs e)
        {
        }

        private void Current_OnRewardedVideoAdLoaded(object sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                RewardedAdShowButton.IsVisible = true;
            });
        }

        /// <summary>
        /// DisplayPromptAsync returns null on cancel, so cancelling or entering blank text ends
        /// here without a server call.
        /// </summary>
        private async void SetCustomUniqueId()
        {
            var res = await DisplayPromptAsync("Изменение промокода", "Установите собственный красивый промокод и приглашайте рефералов. Если пользователь регистрируется и указывает ваш промокод, вы будете получать 10% от их дохода. Минимум 5 символов, максимум 8: ", "Установить", "Отмена", "Придумайте свой промокод");

            if (string.IsNullOrWhiteSpace(res))
                return;

            var changingResultIsOk = await MainMdp.Client.SetCustomUniqueId(res);

            if (!changingResultIsOk)
                await DisplayAlert("Личный промокод", "Промокод не изменён: возможно такой уже есть, либо он короче 5 символов или длиннее 8", "Ок");

            // The new code is stored locally only after the server accepts it. It is assigned
            // before the view update so the page shows it, and then it is written to disk.
            if (changingResultIsOk)
            {
                await DisplayAlert("Личный промокод", "Промокод изменён!", "Ок");
                MainMdp.Client.UniqueId = res;
                UpdateClientViewModelOnMainPage();
                MainMdp.Client.WriteUserInfoOnDisk();
            }
        }

        /// <summary>
        /// Copies the client's fields into the bound view model. Null names become empty strings.
        /// The "N" format uses the current culture; under an invariant culture 1234.5 becomes
        /// "1,234.50".
        /// </summary>
        private void UpdateClientViewModelOnMainPage()
        {
            ClientView.Name = MainMdp.Client.Name ?? "";
            ClientView.LastName = MainMdp.Client.LastName ?? "";
            ClientView.InAppBalance = $"{MainMdp.Client.InAppCurrencyBalance:N}";
            ClientView.ReservedInAppBalance = $"{MainMdp.Client.ReservedInAppBalance:N}";
            ClientView.UniqueId = MainMdp.Client.UniqueId;

            // This call is async void and is not awaited, so the button's visibility may change
            // after this method returns.
            CheckEnterPromoCodeAvailability();

            // Every caller relies on this line to stop the spinner that the refresh command
            // started.
            RefreshingIndicator.IsRunning = false;
        }

        public ClientViewModel ClientView { get; set; }


        /// <summary>
        /// Any exception is swallowed, so a failed request leaves the button as it was.
        /// </summary>
        private async void CheckEnterPromoCodeAvailability()
        {
            try
            {
                if (await CanAskForPromoCodeRequest.CanAskForPromoCode(MainMdp.Client.Id, MainMdp.Client.JwtToken, MainMdp.MainUri))
                    EnterPromoCodeButton.IsVisible = true;
                else
                    EnterPromoCodeButton.IsVisible = false;
            }
            catch { }
        }

        private async void CopyReferalCode_Clicked(object sender, EventArgs e)
        {
            // Copies the current UniqueId, which includes any custom code set earlier in this
            // session.
            await Clipboard.SetTextAsync(MainMdp.Client.UniqueId);
            await DisplayAlert("Скопировано в буфер обмена!", "Промокод скопирован. Попросите друзей указывать его при регистрации, они получат приветственный бонус, а вы будете получать 10% от их дохода. Обратите внимание, что вы можете изменять промокод в любое время, используя эту возможность, вы можете сделать ваш промокод читаемым и узнаваемым.", "Хорошо!");
        }

        private void GetSupportButton_Clicked(object sender, EventArgs e)
        {
            // The host page, not this page, handles the switch to the support page with the given
            // title.
            MainMdp.ChangeDetailRequested.Invoke(typeof(CustomerSupport), "Техподдержка");
        }

        private async void BuyCoinsButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new InAppPurchases());
        }

        /// <summary>
        /// Same action as SetCustomUniqueIdCommand, wired to a clicked event instead of a binding.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            SetCustomUniqueId();
        }

        /// <summary>
        /// The server's reply text is shown as it is. Any exception, including from the prompt or
        /// the request, shows the generic server error message instead.
        /// </summary>
        private async void EnterPromoCodeButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                var res = await DisplayPromptAsync("Промокод", "У вас есть промокод? Введите его сейчас и получите бонус 25 монет!", "Ок", "Отмена", "Промокод на бонус");

                if (string.IsNullOrWhiteSpace(res))
                    return;

                var reqRes = await Helper.SetParent(MainMdp.MainUri, MainMdp.Client.JwtToken, res, MainMdp.Client.Id);

                await DisplayAlert("Промокод на бонус", reqRes, "Ок");

                // Re-running the update also re-checks whether the promo-code button should still
                // be offered.
                UpdateClientViewModelOnMainPage();
            }
            catch
            {
                await DisplayAlert("Промокод на бонус", MainMdp.SERVERERRORMESSAGE, "Ок");
            }
        }

        /// <summary>
        /// The loaded state is checked again because it may have changed since the button was
        /// revealed. If no ad is loaded, the button is hidden.
        /// </summary>
        private async void RewardedAdShowButton_Clicked(object sender, EventArgs e)
        {
            if (!CrossMTAdmob.Current.IsRewardedVideoLoaded())
            {
                await DisplayAlert("Упс", "Просмотр видео на данный момент недоступен, попробуйте, пожалуйста, позже", "Ок");
                RewardedAdShowButton.IsVisible = false;
                return;
            }

            var answ = await DisplayAlert("Просмотр объявления", 
                $"Вам предлагается просмотреть рекламное объявление за награду.{Environment.NewLine}{Environment.NewLine}" +
                $"Правила:{Environment.NewLine}" +
                $"1. Награда - 10 монет;{Environment.NewLine}" +
                $"2. Количество и частота просмотров ограничены, максимум 5 просмотров в день;{Environment.NewLine}" +
                $"3. Награда может быть начислена только после полного просмотра объявления;{Environment.NewLine}" +
                $"4. Возможны небольшие задержки при начислении награды.{Environment.NewLine}{Environment.NewLine}" +
                $"Функция предоставляется \"Как есть\", размер награды и ограничение на количество просмотров фиксированы, а доступных видео может не быть.{Environment.NewLine}", "Ок", "отмена");

            // Declining leaves the button visible and the ad loaded for later.
            if (!answ)
                return;

            // The button is hidden before the ad starts so one ad cannot be triggered twice. The
            // next load event shows it again.
            RewardedAdShowButton.IsVisible = false;

            CrossMTAdmob.Current.ShowRewardedVideo();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Asks the host to show DepositsPage with the given title, as the support button does
            // for its page.
            MainMdp.ChangeDetailRequested.Invoke(typeof(DepositsPage), "Детализация");
        }
    }
}
