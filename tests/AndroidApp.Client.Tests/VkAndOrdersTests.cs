using System;
using System.IO;
using System.Linq;
using Library;
using Plugin.StoreReview;
using PromotionBackend;
using Rg.Plugins.Popup.Services;
using VkStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace AndroidApp.Client.Tests
{
    /// <summary>The VK stand-in, shared by one class's tests (each test makes its own VK users).</summary>
    public sealed class VkFixture : IDisposable
    {
        /// <summary>
        /// xUnit creates this once for every test in the class and disposes it after the last one,
        /// so VK state such as issued tokens carries over between tests unless a test clears it.
        /// </summary>
        public readonly VkHost Vk = VkServer.Start(0);
        public void Dispose() => Vk.Dispose();
    }

    /// <summary>VK sign-in, linking and unlinking, and the orders: the form, My orders, an order's report.</summary>
    public class VkAndOrdersTests : ClientTestBase, IClassFixture<VkFixture>
    {
        public VkAndOrdersTests(VkFixture fixture) => UseVk(fixture.Vk);

        /// <summary>A VK user with a password for the sign-in page; returns its id.</summary>
        long VkUser(string first, string last) =>
            (long)VkAdmin("user", ("first_name", first), ("last_name", last), ("sex", 1), ("password", "vkpass1"))["id"];

        /// <summary>
        /// Link given to orders that the tests create directly; the repeat test expects this exact
        /// text back in the refilled form.
        /// </summary>
        const string Wall = "https://vk.com/wall1_1";

        void OpenMenuEntry(string entry)
        {
            OpenMenu();
            Tap(entry);
        }

        /// <summary>
        /// The file where the app saves the VK login; tests wait for it to appear on sign-in and to
        /// vanish when the login is dropped.
        /// </summary>
        static string VkUserInfo => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VkUserInfo");

        [Fact]
        public void SignInWithVkCreatesAnAccountNamedFromVkAndTheNextStartRestoresTheVkLogin()
        {
            var vkId = VkUser("Мария", "Соколова");
            Start();
            Tap("Войти через ВКонтакте");
            SignInOnVkPage(vkId);

            WaitFor("ваш промокод");
            Assert.Contains("Мария Соколова", Screen);
            var account = Locked(s => s.Accounts.Single());
            Assert.Equal((vkId, "Мария", "Соколова"), (account.VkId, account.FirstName, account.LastName));

            // A second Start has to restore the VK session from the saved login, and the single
            // account shows that no second account was made.
            Start();
            WaitFor("Мария Соколова");
            // Polled rather than asserted once, because the session can be restored only after the
            // name is already on screen.
            FormsScreen.WaitUntil(() => MainMdp.VkUser.IsAuthorized);
            Assert.Equal(vkId, Phone.Run(() => MainMdp.VkUser.UserId));
            Assert.Single(Locked(s => s.Accounts));
        }

        [Fact]
        public void WithoutAVkSignInPageFromTheServerTheSignInPageSaysSo()
        {
            // With no VK API address from the backend, the VK button has to end on the error
            // screen without creating an account.
            Backend.VkApiUrl = null;
            Start();
            Tap("Войти через ВКонтакте");

            WaitFor("Что-то не так");
            Assert.Contains("Произошла ошибка получения данных с сервера.", Screen);
            Assert.Empty(Locked(s => s.Accounts));
        }

        [Fact]
        public void AVkLoginThatVkNoLongerAcceptsIsForgottenAtTheNextStart()
        {
            var vkId = VkUser("Мария", "Соколова");
            Start();
            Tap("Войти через ВКонтакте");
            SignInOnVkPage(vkId);
            WaitFor("ваш промокод");
            FormsScreen.WaitUntil(() => File.Exists(VkUserInfo));
            lock (Vk.State) Vk.State.Tokens.Clear();

            Start();
            WaitFor("Мария Соколова");
            // The app deletes the saved login file and stays signed out, instead of keeping a
            // token VK refuses.
            FormsScreen.WaitUntil(() => !File.Exists(VkUserInfo));
            Assert.False(Phone.Run(() => MainMdp.VkUser.IsAuthorized));
        }

        [Fact]
        public void TheOrderFormAsksForEachMissingFieldThenLaunchesTheOrderWithTheBudgetInReserve()
        {
            var vkId = VkUser("Анна", "Петрова");
            var post = (long)VkAdmin("post", ("owner_id", vkId), ("text", "hello"))["id"];
            // Starts with 120 coins; launching 10 likes at 5 each should leave 70 in the app and
            // 50 in reserve, as the last assert checks.
            var account = SignedIn(120);
            OpenMenuEntry("Заказать");
            WaitFor("[Запускаем]");
            // This glyph button opens the hint with the minimum prices, and "Прочитано" closes it.
            Tap("\uf059");
            WaitFor("Минимальная цена: лайк — 2 монеты");
            Tap("Прочитано");

            // Each tap on "Запускаем" stops at the first missing field, in this order: order type,
            // then link, then count.
            Tap("Запускаем");
            WaitFor("Что будем заказывать?");
            Tap("Лайки");
            WaitFor("Поставить лайк");
            Tap("Запускаем");
            WaitFor("«Вставьте ссылку сюда»");
            // Submitting an empty link keeps the prompt open and names the field again.
            Tap("Готово!");
            Assert.Contains("«Вставьте ссылку сюда»", Screen);
            // The spaces around the link are deliberate; the stored order link must come back
            // trimmed.
            FormsScreen.Enter("Вставьте ссылку сюда", $" https://vk.com/wall{vkId}_{post} ");
            Tap("Готово!");
            Tap("Запускаем");
            WaitFor("Сколько нужно лайков?");
            // "1x" is not a number, so the count prompt stays open with the field named.
            FormsScreen.Enter("Количество", "1x");
            Tap("Готово!");
            Assert.Contains("«Количество»", Screen);
            FormsScreen.Enter("Количество", "10");
            // The default price per like is 4, so 10 likes cost 40; picking 5 makes it 10 × 5 =
            // 50.
            Assert.Contains("[Цена: 4 ▾]", Screen);
            Assert.Contains("40 монет", Screen);
            Tap("Цена");
            Tap("5");
            Assert.Contains("50 монет", Screen);
            Tap("Готово!");
            Assert.Contains("10 шт. по 5 мон.", Screen);
            Assert.Contains("спишется 50 монет", Screen);
            Tap("Запускаем");
            // The interval dialog starts at 3; moving the slider to 10 shows "1 in 10 min" and is
            // stored as IntervalRules 10.
            WaitFor("Выдавать задания не чаще");
            Assert.Contains("[3]", Screen);
            // Drags the slider.
            Phone.Run(() => ((Page)PopupNavigation.Instance.PopupStack.Last()).FindByName<Slider>("IntervalSlider").Value = 10);
            Tap("Я понимаю");
            Assert.Contains("Не чаще 1 в 10 мин", Screen);

            // Choosing women becomes Gender.WOMAN on the stored order.
            Tap("Мой контент для всех");
            Tap("женщин");
            Tap("Готово!");
            Assert.Contains("Мой контент для женщин", Screen);
            Tap("Описание к заказу");
            // The padded comment is stored trimmed, while its row shows a shortened preview.
            FormsScreen.Enter("Введите комментарий", "  Поставьте лайк, пожалуйста  ");
            Tap("Готово!");
            Assert.Contains("Поставьте лайк, п   ↴", Screen);

            Tap("Запускаем");
            WaitFor("Прочитано");
            // Order number 1 because the store is fresh; 50 = 10 × 5 moves from the balance into
            // reserve.
            Assert.Contains("Заказ №1 запущен! В резерв переведено 50 монет.", Screen);
            var order = Locked(s => s.Offers.Single());
            Assert.Equal((OfferType.Like, $"https://vk.com/wall{vkId}_{post}", 10, 5m, 10, Gender.WOMAN, "Поставьте лайк, пожалуйста"),
                (order.Type, order.Link, order.RequestedCount, order.PricePerExe, order.IntervalRules, order.GenderTargeting, order.Comment));
            Assert.Equal((70m, 50m), Locked(s => (account.InApp, account.Reserved)));
        }

        [Fact]
        public void MyOrdersListsTheLast30OrAllAndCancelReturnsTheReserve()
        {
            var account = SignedIn(100);
            // 31 orders of 1 like at 2 reserve 62, and the 32nd (10 likes at 3) reserves 30,
            // leaving 100 − 62 − 30 = 8 in the app.
            for (var i = 0; i < 31; i++) Order(account, OfferType.Like, Wall, 1, 2, 5);
            Assert.Equal(32, Order(account, OfferType.Like, Wall, 10, 3, 5).Id);
            // The review-request count is read first, so the asserts see exactly one request made
            // by opening My orders and none from the later refresh.
            var reviews = CrossStoreReview.Current.Requests;
            OpenMenuEntry("Мои заказы");
            WaitFor("Выполняется: 0/10");
            // By default only the last 30 orders are listed; picking "Все" brings it to all 32.
            Assert.Equal(30, Rows());
            Assert.Equal(reviews + 1, CrossStoreReview.Current.Requests);
            Tap("Сколько заказов загрузить?");
            Tap("Все");
            FormsScreen.WaitUntil(() => Rows() == 32);

            TapRow("Выполняется: 0/10");
            WaitFor("Остановить заказ");
            // The budget is 10 × 3 = 30.
            Assert.Contains("Бюджет: 30", Screen);
            Tap("Остановить заказ");
            Assert.Equal(("Отмена задания", "Заказ остановлен."), (WaitForDialog().Title, WaitForDialog().Message));
            Tap("Ок");
            Assert.DoesNotContain("Остановить заказ", Screen);
            // Cancelling returns the 30: 8 + 30 = 38 in the app, and 31 × 2 = 62 stays reserved
            // for the other orders.
            Assert.Equal((38m, 31 * 2m), Locked(s => (account.InApp, account.Reserved)));
            Assert.Equal("Отменено", Locked(s => s.Offers.Last().Status));

            Phone.Back();
            WaitFor("Отменено: 0/10");
            // Coming back from the order page resets the picker to the last 30.
            Assert.Contains("[Сколько заказов загрузить?: Последние 30 ▾]", Screen);
            // Order 33 is added in the store while the list is open; only a pull-to-refresh shows
            // it, and the list still holds 30 rows.
            Order(account, OfferType.Like, Wall, 7, 2, 5);
            // Pulls the list down.
            var page = Phone.Run(() => (VkMyOrders)((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage);
            Phone.Run(() => page.ListView.BeginRefresh());
            WaitFor("Выполняется: 0/7");
            Assert.Equal(30, Rows());
            Assert.Equal(reviews + 1, CrossStoreReview.Current.Requests);

            // A load the server refuses says so, and the picker and the pull work again.
            lock (Backend.Store) Backend.Store.Tokens.Clear();
            Phone.Run(() => page.ListView.BeginRefresh());
            WaitFor("Произошла ошибка получения данных");
            // After the failed load the picker is enabled again and the refresh indicator has
            // stopped, so the user can retry.
            Assert.True(Phone.Run(() => page.FindByName<Picker>("CountOfOffersToLoadPicker").IsEnabled && !page.ListView.IsRefreshing));
        }

        [Fact]
        public void CancellingAnOrderThatEndedMeanwhileIsRefusedAndReturnsNothing()
        {
            var account = SignedIn(100);
            Order(account, OfferType.Like, Wall, 10, 3, 5);
            OpenMenuEntry("Мои заказы");
            WaitFor("Выполняется: 0/10");
            TapRow("Выполняется: 0/10");
            WaitFor("Остановить заказ");
            // Marking the order completed after its page opened makes the server refuse the stop
            // that the page still offers.
            lock (Backend.Store) Backend.Store.Offers.Single().Status = "Выполнено";

            Tap("Остановить заказ");
            Assert.Equal("Не удалось отменить заказ, он, скорее всего, уже отменён или исполнен.", WaitForDialog().Message);
            Tap("Ок");
            // The stop button stays, and balances remain 70 in the app and 30 reserved, because
            // the 10 × 3 reserve is not returned.
            Assert.Contains("[Остановить заказ]", Screen);
            Assert.Equal((70m, 30m), Locked(s => (account.InApp, account.Reserved)));
        }

        [Fact]
        public void AGuestMayFillTheOrderFormButMustSignInToLaunchIt()
        {
            // Without signing in, the form opens, but the first launch tap asks the user to sign
            // in before asking for the order type.
            Start();
            OpenMenuEntry("Заказать");
            Tap("Запускаем");

            WaitFor("Требуется авторизация");
            Assert.DoesNotContain("Что будем заказывать?", Screen);
        }

        /// <summary>Taps the list row whose label holds the text.</summary>
        void TapRow(string text) => Tap(FormsScreen.Shown<Label>().Select(l => l.FormattedText?.ToString() ?? l.Text).First(t => t?.Contains(text) == true));

        /// <summary>
        /// Counts the lines of the screen text that hold a running or cancelled status, which is
        /// one per order row.
        /// </summary>
        int Rows() => Screen.Split('\n').Count(l => l.Contains("Выполняется:") || l.Contains("Отменено:"));

        [Fact]
        public void AnOrdersReportShowsItsCompletionsAndSendsAComplaintAboutAnExecutor()
        {
            // 5 likes at 2; the completion below is tied to offer 1, the first order in the fresh
            // store.
            var account = SignedIn(100);
            Order(account, OfferType.Like, Wall, 5, 2, 5);
            Account executor;
            lock (Backend.Store)
            {
                executor = Backend.Store.NewAccount("Олег", "Иванов");
                // A successful completion by this executor is what puts the executor's id in the
                // report.
                Backend.Store.Completions.Add(new Completion { OfferId = 1, ExecutorId = executor.Id, Result = CompletionResult.CompletedSuccessfuly, DateCreated = DateTimeOffset.UtcNow });
            }
            OpenMenuEntry("Мои заказы");
            WaitFor("Выполняется: 0/5");
            TapRow("Выполняется: 0/5");
            WaitFor(executor.Id);
            Assert.Contains("Выполнено (", Screen);

            // Tapping the executor's id opens the complaint prompt; the complaint is stored with
            // the executor as its target and offer 1.
            Tap(executor.Id);
            var prompt = WaitForDialog();
            Assert.Equal("Пожаловаться", prompt.Title);
            FormsScreen.Enter("Пожалуйста, опишите проблему", "Отписался сразу после выполнения");
            Tap("Отправить");
            Assert.Equal(("Спасибо", "Спасибо! Жалоба отправлена и будет рассмотрена."), (WaitForDialog().Title, WaitForDialog().Message));
            var complaint = Locked(s => s.Complaints.Single());
            Assert.Equal((executor.Id, "Отписался сразу после выполнения", 1), (complaint.TargetId, complaint.Text, complaint.OfferId));
        }

        [Fact]
        public void RepeatFillsTheFormWithTheOrderAndAnOrderTheBalanceCannotPayIsRefusedWithTheServersText()
        {
            // 60 coins; the first order (10 × 4) reserves 40 and leaves 20, so a repeat costing 40
            // has to be refused.
            var account = SignedIn(60);
            Order(account, OfferType.Like, Wall, 10, 4, 5);
            OpenMenuEntry("Мои заказы");
            WaitFor("Выполняется: 0/10");
            TapRow("Выполняется: 0/10");
            WaitFor("Остановить заказ");
            // This glyph button on the order page offers to create the same order again.
            Tap("\uf055");
            Assert.Equal("Создать точно такой же заказ?", WaitForDialog().Message);
            Tap("Да");
            WaitFor("[Запускаем]");
            // The refilled form has to show the original's type, link, count and price, interval
            // and total.
            foreach (var row in new[] { "Поставить лайк", "https://vk.com/wall1_1", "10 шт. по 4 мон.", "Не чаще 1 в 5 мин", "спишется 40 монет" })
                Assert.Contains(row, Screen);

            Tap("Запускаем");
            WaitFor("Прочитано");
            // The refusal text comes from the server; there is still only one offer, and the
            // balances are unchanged.
            Assert.Contains("Недостаточно монет: заказ стоит 40, на балансе 20. Пополните баланс или уменьшите заказ.", Screen);
            Assert.Single(Locked(s => s.Offers));
            Assert.Equal((20m, 40m), Locked(s => (account.InApp, account.Reserved)));
        }

        [Fact]
        public void LinkingAVkAccountOfAnotherAccountIsRefusedWhileAFreeOneIsLinked()
        {
            var taken = VkUser("Олег", "Иванов");
            var free = VkUser("Анна", "Петрова");
            // Another account already holds this VK id, so linking it to the signed-in account has
            // to fail.
            lock (Backend.Store) Backend.Store.NewAccount("Олег", "Иванов").VkId = taken;
            var account = SignedIn(10);
            OpenMenuEntry("Заработать монеты");
            Tap("Получить задания");
            SignInOnVkPage(taken);

            WaitFor("Авторизация через VK");
            Assert.Contains("Этот VK аккаунт нельзя использовать с текущим RennoRio аккаунтом, так как он используется с другим RennoRio аккаунтом.", Screen);
            // The refusal leaves the account unlinked and saves no VK login.
            Assert.Equal(0, Locked(s => account.VkId));
            Assert.False(File.Exists(VkUserInfo));
            Tap("Прочитано");

            Tap("Получить задания");
            SignInOnVkPage(free);
            // The free VK id is linked in the store first, and the login file is saved after it.
            FormsScreen.WaitUntil(() => Locked(s => account.VkId) == free);
            FormsScreen.WaitUntil(() => File.Exists(VkUserInfo));
        }

        [Fact]
        public void UnlinkingVkWorksOnlyOnceTheAccountHasAnEmail()
        {
            var vkId = VkUser("Мария", "Соколова");
            Start();
            Tap("Войти через ВКонтакте");
            SignInOnVkPage(vkId);
            WaitFor("ваш промокод");
            OpenMenuEntry("Настройки");
            Tap("Отвязать VK");
            // Without a confirmed email, unlinking is refused and the VK id stays on the account.
            Assert.Equal("Не привязан подтверждённый email", WaitForDialog().Title);
            Tap("Ок");
            var account = Locked(s => s.Accounts.Single());
            Assert.Equal(vkId, account.VkId);

            // Once an email is set, unlinking asks for confirmation, then clears VkId and deletes
            // the saved login.
            SetEmail("maria@mail.example", "Secret12");
            WaitForDialog();
            Tap("Ок");
            OpenMenuEntry("Настройки");
            Tap("Отвязать VK");
            Assert.Equal("Необходимо подтвердить действие", WaitForDialog().Title);
            Tap("Отвязать");
            WaitFor("Теперь к этому RennoRio аккаунту снова можно привязать VK аккаунт");
            Assert.Equal(0, Locked(s => account.VkId));
            Assert.False(File.Exists(VkUserInfo));
        }
    }
}
