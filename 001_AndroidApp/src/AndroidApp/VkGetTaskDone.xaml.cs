/*
 * Shows a page where a signed-in user fetches a list of VK tasks and sees them as cards. A button
 * click first checks account sign-in, then VK sign-in, then a server check through GetMe; if VK
 * sign-in is missing or the check returns false, a web sign-in popup opens instead of loading
 * tasks. The popup's navigation handler spots the VK access token in the redirect URL, validates
 * the VK account and then loads tasks through the same TaskReceiver routine. A named lock keeps
 * TaskReceiver from running twice at once. The offer-type label is refreshed whenever any popup
 * closes.
 */
using AndroidApp.Controls;
using AndroidApp.PlatformDepended;
using Library;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VkGetTaskDone : ContentPage
    {
        public ListView ListView { get; set; }

        public VkTaskBrowser _vkTaskBrowser { get; set; }
        public Helpers.AvailableTask TasksToModerate { get; set; } = new Helpers.AvailableTask();
        public List<string> OfferFilters { get; set; }
        public string IndicatorColor { get; set; }

        /// <summary>
        /// Bound from the page markup; it only pushes a static help popup and reads no page state,
        /// so it can live in a property initializer.
        /// </summary>
        public ICommand VkGetTaskDoneRequestedCommand { get; set; } = new Command(async () =>
        {
            string InfoText = "Пожалуйста, будьте вежливы: RennoRio не место для оскорблений, сообщество состоит из таких же пользователей как мы с вами, давайте относиться друг к другу так, как мы хотим чтобы относились к нам ❤\uFE0F\n\nЕсли задания не засчитываются, убедитесь что вы не перезашли в другой VK и выполняете их с того VK, который привязан к вашему RennoRio аккаунту, иначе RennoRio просто не сможет найти ваши выполнения. Отвязать VK можно в настройках.\n\nКогда задание будет засчитано, нажмите на зелёную галочку на карточке задания чтобы проверить статус выполнения";
            await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("О заданиях", InfoText));
        });

        public VkGetTaskDone()
        {
            InitializeComponent();
            // Clears the "TaskReceiver" lock when the page is built, so a lock left held elsewhere
            // does not block the first fetch on this page.
            UserLockConcurrencyIsNotExtension.Unlock("TaskReceiver");
            BindingContext = this;
            // Called directly to set the filter label at start; the handler ignores both
            // arguments, so nulls are fine.
            Instance_Popped(null, null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing only while the page is visible means closing any popup, such as a filter
            // chooser, re-reads App.OfferType into the label.
            PopupNavigation.Instance.Popped += Instance_Popped;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing here keeps the shared PopupNavigation instance from holding a hidden
            // page.
            PopupNavigation.Instance.Popped -= Instance_Popped;
        }

        /// <summary>
        /// OfferType.None maps to a fixed "any tasks" text; every other value is turned into text
        /// by EnumsToNames.
        /// </summary>
        private void Instance_Popped(object sender, PopupNavigationEventArgs e)
        {
            if (App.OfferType == OfferType.None)
            {
                TaskSelectorDropList.Text = "Любые задания";
            }
            else
            {
                TaskSelectorDropList.Text = EnumsToNames.GetNameOfOfferType(App.OfferType);
            }
        }

        /// <summary>
        /// Flips the indicator instead of setting it, so start and stop calls must come in pairs;
        /// one unmatched call leaves the spinner in the wrong state.
        /// </summary>
        private void ToogleLoadingAI()
        {
            LoadingIndicator.IsRunning = !LoadingIndicator.IsRunning;
        }

        private async Task TaskReceiver()
        {
            // A failed lock returns before the try block, so the finally below does not run and
            // does not release a lock owned by the fetch already running.
            if (!UserLockConcurrencyIsNotExtension.Lock("TaskReceiver"))
            {
                return;
            }
            try
            {
                try
                {
                    // Old cards are removed before the request, so a failed fetch leaves the list
                    // empty rather than stale.
                    TasksLayout.Children.Clear();
                    GetTasksButton.IsEnabled = false;
                    GetTasksButton.Text = "Получение списка...";
                    ToogleLoadingAI();
                    // A null result adds no cards and shows no error; only an exception reaches
                    // the alert.
                    var newTasksArray = await Helpers.AvailableTask.GetAvailableTasks(MainMdp.Client.Id, MainMdp.Client.JwtToken, MainMdp.MainUri, AppInfo.BuildString, App.OfferType);
                    if (newTasksArray != null)
                    {
                        foreach (var current_task in newTasksArray)
                        {
                            // Each task is checked one after another with its own awaited call. A
                            // task is shown only when ModerateTask returns false.
                            bool moder = await Helpers.Moderation.ModerateTask(current_task, MainMdp.VkUser, MainMdp.Client.Id, MainMdp.MainUri, MainMdp.Client.JwtToken, false);
                            if (!moder)
                            {
                                // Inserting at index 0 reverses the server order. For tasks A, B
                                // and C, the cards read C, B, A from the top.
                                TasksLayout.Children.Insert(0, new TaskControlView(new VkTaskViewModel(current_task)));
                            }
                        }
                    }
                }
                catch
                {
                    await DisplayAlert("Ошибка", "Произошла ошибка получения данных с сервера. Если у вас стабильное подключение к интернету, скорее всего RennoRio на техническом обслуживании, попробуйте, пожалуйста, повторить через пару минут.\n\nЕсли ошибка сохраняется:\n1 - Убедитесь что на вашем устройстве правильно установлены дата и время;\n2 - Попробуйте переподключиться к интернету или к другой сети;\n3 - Обратитесь в поддержку.", "Хорошо!");
                }
            }
            finally
            {
                // Runs after both success and the caught error, so the button and the lock always
                // return to their idle state after a fetch that took the lock.
                UserLockConcurrencyIsNotExtension.Unlock("TaskReceiver");
                ToogleLoadingAI();
                GetTasksButton.Text = "Получить актуальные задания";
                GetTasksButton.IsEnabled = true;
            }
        }

        private AuthorizePage _authorizePage { get; set; }

        /// <summary>
        /// Checks run in a fixed order: account sign-in, then VK link, then the GetMe check. Tasks
        /// are fetched only if all three pass.
        /// </summary>
        private async void GetTasksButton_Clicked(object sender, EventArgs e)
        {
            if (!MainMdp.Client.Authorized)
            {
                if (await DisplayAlert("Не авторизован", "Чтобы выполнять задания и зарабатывать монеты, вам нужно войти в ваш RennoRio аккаунт. Если у вас ещё нет аккаунта, вы можете зарегистрироваться и получить стартовый запас монет. Авторизоваться?", "Авторизоваться", "Отмена"))
                {
                    MainMdp.ChangeDetailRequested.Invoke(typeof(SignInPage), "Вход");
                }
                return;
            }
            // A VK session that is not authorized, or an account with no linked VK id (0), both
            // lead to the web sign-in popup.
            if (!MainMdp.VkUser.IsAuthorized || MainMdp.Client.VkId == 0)
            {
                try
                {
                    // Cookies are cleared first so the web view opens without an earlier VK
                    // session.
                    DependencyService.Get<ICookieCleaner>().ClearCookies();
                    ToogleLoadingAI();
                    var page = new AuthorizePage(await Helpers.Helper.GetAuthVkSource(MainMdp.MainUri), true);
                    ToogleLoadingAI();
                    // An empty source means the server gave no sign-in page.
                    if (string.IsNullOrWhiteSpace(page.AuthSource))
                    {
                        await DisplayAlert("Ошибка", MainMdp.SERVERERRORMESSAGE, "Хорошо!");
                        return;
                    }
                    // Sign-in finishes in WebView_Navigating1, which then fetches the tasks; this
                    // method returns without fetching.
                    page.WebView.Navigating += WebView_Navigating1;
                    await PopupNavigation.Instance.PushAsync(page);
                }
                catch
                {
                    // Set directly rather than toggled, because the exception may come before or
                    // after the matching toggle call.
                    LoadingIndicator.IsRunning = false;
                    await DisplayAlert("Ошибка", MainMdp.SERVERERRORMESSAGE, "Хорошо!");
                }
                return;
            }
            else
            {
                try
                {
                    // A false result sends the user through VK sign-in again. A failed check has
                    // shown its own message when it throws.
                    var getResult = await MainMdp.Client.GetMe();
                    if (getResult == false)
                    {
                        DependencyService.Get<ICookieCleaner>().ClearCookies();
                        ToogleLoadingAI();
                        var page = new AuthorizePage(await Helpers.Helper.GetAuthVkSource(MainMdp.MainUri), true);
                        ToogleLoadingAI();
                        if (string.IsNullOrWhiteSpace(page.AuthSource))
                        {
                            await DisplayAlert("Ошибка", MainMdp.SERVERERRORMESSAGE, "Хорошо!");
                            return;
                        }
                        page.WebView.Navigating += WebView_Navigating1;
                        await PopupNavigation.Instance.PushAsync(page);
                        return;
                    }
                }
                catch
                {
                    // A failed GetMe returns quietly; no alert is shown here.
                    LoadingIndicator.IsRunning = false;
                    return;
                }
            }
            await TaskReceiver();
        }

        /// <summary>
        /// Runs on every navigation inside the sign-in popup. For URLs without a token the two
        /// toggles cancel out, so the spinner blinks only.
        /// </summary>
        private async void WebView_Navigating1(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                ToogleLoadingAI();
                if (e.Url.Contains("access_token"))
                {
                    // Cancelling stops the web view from loading the redirect; the URL is used
                    // only to read the token.
                    e.Cancel = true;
                    // All popups are closed before validation, so any message popup below opens on
                    // the bare page.
                    await PopupNavigation.Instance.PopAllAsync();
                    var authResult = await VkValidation.CheckIfTheUserCanUseThisVkAccountAndAuthorize(e.Url, MainMdp.Client, MainMdp.VkUser);
                    {
                        if (!authResult)
                        {


                            string text;

                            // A non-zero VkId means this account already has another VK linked;
                            // zero means the VK account in use is linked to another account.
                            if (MainMdp.Client.VkId != 0)
                            {
                                text = $"Текущий аккаунт RennoRio связан с другим вашим VK аккаунтом, его id - {MainMdp.Client.VkId}, " +
                                "c RennoRio аккаунтом можно связать только один аккаунт VK. \nВ настройках вы можете отвязать страницу VK от вашего RennoRio аккаунта.";
                            }
                            else
                            {
                                text = "Этот VK аккаунт нельзя использовать с текущим RennoRio аккаунтом, так как он используется с другим RennoRio аккаунтом. \nВ настройках можно отвязать страницу ВК от своего RennoRio аккаунта.\nЧтобы отвязать VK, через который вы сейчас авторизуетесь, вам нужно сделать следующее:\nНастройки > Выход, на странице входа авторизуйтесь через этот VK, вы попадёте на аккаунт RennoRio, к которому он привязан. Далее зайдите снова в Настройки и нажмите \"Отвязать VK\"";
                            }

                            await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Авторизация через VK", text + "\nЕсли вам нужна помощь, пожалуйста, обратитесь в поддержку, вам обязательно помогут"));

                            // Clearing cookies here makes the next sign-in attempt start without
                            // the rejected VK session.
                            DependencyService.Get<ICookieCleaner>().ClearCookies();
                            return;
                        }
                        // Runs inside the spinner toggles of this handler, and TaskReceiver
                        // toggles the spinner twice more, so the pairs stay balanced.
                        await TaskReceiver();
                    }
                }
            }
            catch
            {
                // Any exception, from popup handling, validation or the task fetch, ends in the
                // same generic server-error popup.
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Авторизация через VK", MainMdp.SERVERERRORMESSAGE));
            }
            finally
            {
                ToogleLoadingAI();
            }
        }
    }
}
