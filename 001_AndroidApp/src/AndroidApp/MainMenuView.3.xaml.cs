using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace AndroidApp {
    public partial class MainMenuView {
        public ListView ListView { get; set; }
        public ICommand RefreshBalance { get; set; }

        #region async methods

        private async void UpdateBalance() {
            MainMenuActivityIndicator.IsRunning = true;
            // BalanceRefreshed runs only when the refresh returns true, but the indicator stops
            // either way.
            if (await MainMdp.Client.RefreshBalance()) {
                MainMdp.BalanceRefreshed();
            }

            MainMenuActivityIndicator.IsRunning = false;
        }

        private async void ShowCoinsInfo() {
            // Without a JWT token nothing is shown.
            if (string.IsNullOrWhiteSpace(MainMdp.Client.JwtToken)) {
                return;
            }

            // Only Android gets the earning explanation; other platforms get the purchase hint,
            // and both offer the buy button.
            var coinText = Device.RuntimePlatform == Device.Android
                ? "Вы можете получать монеты выполняя задания на страничке \"Заработать монеты\", забирая ежедневные бонусы и приглашая друзей по вашему промокоду. Монеты можно потратить на создание заказов на страничке \"Заказать\"."
                : "Вы можете приобрести монеты на главной страничке.";

            var resp = await DisplayAlert("Монеты", coinText, "Купить монеты", "Закрыть");
            if (resp) {
                MainMdp.ChangeDetailRequested(typeof(InAppPurchases), "Пополнение баланса");
            }
        }

        #endregion
    }
}
