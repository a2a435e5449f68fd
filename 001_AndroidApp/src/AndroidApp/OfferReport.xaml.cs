/*
 * Shows the report for one offer and lets the user cancel it, repeat it or complain about an
 * executor. The constructor copies display values from the dto into plain properties, wires the
 * commands and binds the page to itself. Each time the page appears, the completions are fetched
 * from the server and replace the bound collection while a loader is shown. Cancelling and
 * complaining call helper methods with the client id, token and server address held by MainMdp.
 */
using DataTransferObjectsLib;
using FontAwesome;
using Library;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferReport : ContentPage
    {
        public global::Utils.RangeObservableCollection<CompletionUnitViewModel> Completions { get; set; }
        public bool IsCancellAlowed { get; set; }
        public string IntervalMinutes { get; set; }
        public string Budget { get; set; }
        public string PricePerExe { get; set; }
        public string RequestedCount { get; set; }
        public string OffType { get; set; }
        public string Link { get; set; }
        public OfferDto OfferMeta { get; set; }
        public ICommand RefreshReportCommand { get; set; }
        public ICommand RepeatCommand { get; set; }
        public ICommand GoToMyContentCommand { get; set; }
        public OfferReport(OfferDto dto)
        {
            InitializeComponent();
            Completions = new global::Utils.RangeObservableCollection<CompletionUnitViewModel>();
            Title = $"№{dto.Id}";
            OffType = EnumsToNames.GetNameOfOfferType(dto.Type);
            RequestedCount = $"({dto.RequestedCount})";
            Link = dto.Link;
            Budget = dto.Budget.ToString();
            PricePerExe = dto.PricePerExe.ToString();
            // Cancelling is allowed only while the offer has no completion date. This is read once
            // here; after a successful cancel the handler hides the button directly instead.
            IsCancellAlowed = !dto.DateCompleted.HasValue;
            IntervalMinutes = dto.IntervalRules.ToString();
            OfferMeta = dto;
            // Refresh runs the same load as page appearance.
            RefreshReportCommand = new Command(() => InitializeCollection());
            // After confirmation, the dto's settings are written into the shared
            // App.OfferConstructor before the creation page is pushed. A declined dialog changes
            // nothing.
            RepeatCommand = new Command(async () =>
            {
                var result = await DisplayAlert("Подтверждение", "Создать точно такой же заказ?", "Да", "Отмена");
                if (result)
                {
                    App.OfferConstructor.OfferType = dto.Type;
                    App.OfferConstructor.Gender = dto.GenderTargeting;
                    App.OfferConstructor.OfferComment = dto.Comment;
                    App.OfferConstructor.OfferCount = dto.RequestedCount;
                    App.OfferConstructor.PricePerExe = (int)dto.PricePerExe;
                    App.OfferConstructor.OfferIntervals = dto.IntervalRules;
                    App.OfferConstructor.OfferLink = dto.Link;
                    await Navigation.PushAsync(new Pages.VkCreateOfferV2());
                }
            });
            GoToMyContentCommand = new Command(async () =>
            {
                var authPage = new AuthorizePage(dto.Link, false);
                await PopupNavigation.Instance.PushAsync(authPage, true);
            });
            // The properties above raise no change notifications, so they are all filled before
            // the page becomes its own binding context.
            BindingContext = this;
        }
        protected override void OnAppearing()
        {
            // The report reloads on every appearance, including returns from pages pushed from
            // here.
            InitializeCollection();
            base.OnAppearing();
        }
        private void TurnLoadersOn()
        {
            // Queued onto the UI thread, so the loader can be toggled whatever thread the caller
            // resumes on.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Loading.IsVisible = true;
                Loading.IsRunning = true;
            });
        }
        private void TurnLoadersOf()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Loading.IsVisible = false;
                Loading.IsRunning = false;
            });
        }
        /// <summary>
        /// Old rows stay visible until the server result arrives. Then they are cleared, the loader
        /// is hidden and the new rows are added in one range call.
        /// </summary>
        private async void InitializeCollection()
        {
            TurnLoadersOn();
            var result = await Helpers.Helper.GetOfferReportAsViewModelsOfCompletionUnits(MainMdp.Client.Id, OfferMeta.Id, MainMdp.MainUri, MainMdp.Client.JwtToken);
            if (Completions.Any())
            {
                Completions.Clear();
            }
            TurnLoadersOf();
            Completions.AddRange(result);
        }
        private async void CancellButton_Clicked(object sender, EventArgs e)
        {
            bool cancelResult;
            // Any exception from the request shows the server error text and leaves the offer and
            // button untouched.
            try { cancelResult = await Helpers.Helper.CancellCampaign(OfferMeta.Id, MainMdp.Client.Id, MainMdp.Client.JwtToken, MainMdp.MainUri); }
            catch
            {
                await DisplayAlert("Отмена задания", MainMdp.SERVERERRORMESSAGE, "Ок");
                return;
            }
            // On success the balance is refreshed and the offer is marked completed locally. The
            // button is hidden so it cannot be pressed again.
            if (cancelResult)
            {
                MainMdp.BalanceChanged();
                OfferMeta.DateCompleted = DateTimeOffset.UtcNow;
                CancellButton.IsVisible = false;
            }
            await DisplayAlert("Отмена задания", cancelResult ? "Заказ остановлен." : "Не удалось отменить заказ, он, скорее всего, уже отменён или исполнен.", "Ок");
        }
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // When the selection is reset in finally, the event fires again with no item, so
                // userItem is null and reading ExecutorId throws into the catch.
                var userItem = e.SelectedItem as CompletionUnitViewModel;
                var report = await DisplayPromptAsync("Пожаловаться", $"Вы можете отправить жалобу на пользователя RennoRio: {userItem.ExecutorId}, наша команда модерации рассмотрит её в кратчайшие сроки и примет соответствующие меры.", "Отправить", "Отмена", "Пожалуйста, опишите проблему", 250, Keyboard.Default, string.Empty);
                // Both a cancelled prompt and blank text end without sending anything.
                if (string.IsNullOrWhiteSpace(report))
                {
                    return;
                }
                var result = await Helpers.Helper.ReportUser(MainMdp.MainUri, OfferMeta.Id, MainMdp.Client.Id, userItem.ExecutorId, report, MainMdp.Client.JwtToken);
                await DisplayAlert("Спасибо", result, "Ок");
            }
            catch
            {
                // A cleared selection (no item) has nothing to report.
                if (e.SelectedItem != null)
                    await DisplayAlert("Пожаловаться", MainMdp.SERVERERRORMESSAGE, "Ок");
            }
            finally
            {
                // Clearing the selection lets the same row be chosen again for another complaint.
                ReportList.SelectedItem = null;
            }
        }
    }
}
