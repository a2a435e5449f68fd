/*
 * Shows one task as a tappable tile. Tapping it shows the task's comment in a popup when there is
 * one, then opens a browser page on the task's link. When that page disappears, the task is
 * moderated and the server is asked to accept its completion, which updates the completion state
 * and the balance. The view model's IsBusy flag is set on tap and cleared only when moderation
 * ends, so the tile can't be reopened in between. A report button sends a complaint with a chosen
 * reason and removes the tile.
 */
using AndroidApp.Utils;

using DataTransferObjectsLib;

using Library;

using Rg.Plugins.Popup.Services;

using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskControlView : ContentView
    {
        /// <summary>
        /// Also set as BindingContext, so the XAML bindings follow changes to IsBusy and
        /// CompletionResult made here.
        /// </summary>
        public VkTaskViewModel Task { get; set; }

        public VkTaskBrowser _vkTaskBrowser { get; set; }

        /// <summary>
        /// Last message returned by the acceptance call, shown if the report button is tapped on a
        /// completed task; null until Moderation has run.
        /// </summary>
        string AcceptResult { get; set; }

        public TaskControlView(VkTaskViewModel task)
        {
            InitializeComponent();
            Task = task;

            BindingContext = task;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
        }

        async void OfferTile_Tapped(object sender, EventArgs e)
        {
            // Ignores taps while a previous round is still open and after the task has been
            // completed successfully.
            if (Task.IsBusy || Task.CompletionResult == CompletionResult.CompletedSuccessfuly) return;

            Task.IsBusy = true;
            var selectedTask = Task;

            if (!string.IsNullOrWhiteSpace(selectedTask.Comment))
            {
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Описание", selectedTask.Comment));
            }
            _vkTaskBrowser = new VkTaskBrowser(selectedTask.AvailableTask.VkItemLink);
            await Navigation.PushAsync(_vkTaskBrowser);
            // Each tap creates a new browser page and subscribes only to that instance, so leaving
            // the page starts moderation for this task.
            _vkTaskBrowser.Disappearing += _vkTaskBrowser_Disappearing;
        }

        private async void _vkTaskBrowser_Disappearing(object sender, EventArgs e)
        {
            await Moderation(Task.AvailableTask);
        }

        private async System.Threading.Tasks.Task Moderation(Helpers.AvailableTask task)
        {
            try
            {
                // A false moderation result returns early; the finally block still clears IsBusy
                // and the completion state stays unchanged.
                if (!await Helpers.Moderation.ModerateTask(task, MainMdp.VkUser, MainMdp.Client.Id, MainMdp.MainUri, MainMdp.Client.JwtToken, true)) return;

                var completionResult = await Helpers.Helper.AcceptCompletion(task.OfferId, MainMdp.Client.Id, MainMdp.MainUri, MainMdp.Client.JwtToken, MainMdp.VkUser, AppInfo.BuildString);

                if (completionResult.ShowWarning)
                {
                    await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Результат", completionResult.Message ?? ""));
                }
                // Stored whether or not the completion succeeded, so a later report tap shows the
                // latest server message.
                AcceptResult = completionResult.Message;

                if (completionResult.Result == CompletionResult.CompletedSuccessfuly)
                {
                    Task.CompletionResult = CompletionResult.CompletedSuccessfuly;
                    Taptic.SendHapticClick(1);
                }
                // Raised after every acceptance response, successful or not.
                MainMdp.BalanceChanged.Invoke();
            }
            catch
            {
                // Any exception from moderation, the acceptance request or a popup ends here with
                // the generic server error.
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Результат", MainMdp.SERVERERRORMESSAGE));
            }
            finally
            {
                Task.IsBusy = false;
            }
        }

        private async void ReportButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Task.CompletionResult == CompletionResult.CompletedSuccessfuly)
                {
                    await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Уже выполнено", AcceptResult ?? ""));
                    return;
                }

                var button = (Button)sender;
                // The offer id comes from the button's CommandParameter; a value that cannot be
                // converted throws and reaches the catch below.
                int offerIdFromParameter = Convert.ToInt32(button.CommandParameter);
                var report = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet($"Пожаловаться на заказ №{button.CommandParameter}?", "Отмена", null, "Невыполнимое задание", "Неприемлемое содержание", "Просто пропустить");
                // Cancelling or dismissing the sheet sends no report.
                if (report == "Отмена" || string.IsNullOrWhiteSpace(report)) return;

                ReportOfferReason offerReason;
                switch (report)
                {
                    case "Невыполнимое задание": offerReason = ReportOfferReason.InvalidAssignment; break;
                    case "Неприемлемое содержание": offerReason = ReportOfferReason.InappropriateContent; break;
                    case "Просто пропустить": offerReason = ReportOfferReason.Skipping; break;
                    // The three sheet buttons are mapped above, so this branch mostly keeps
                    // offerReason assigned.
                    default: offerReason = ReportOfferReason.Undefined; break;
                }
                var result = await Helpers.Helper.ReportTheOffer(MainMdp.MainUri, MainMdp.Client.Id, offerIdFromParameter, offerReason, MainMdp.Client.JwtToken);
                Taptic.SendHapticClick(1);
                // The tile then leaves its parent, which must be a FlexLayout.
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Спасибо", result));

                ((FlexLayout)Parent).Children.Remove(this);
            }
            catch
            {
                // On failure the tile stays in place, because removal happens only after the
                // report call returns.
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Жалоба", MainMdp.SERVERERRORMESSAGE));
            }
        }
    }
}
