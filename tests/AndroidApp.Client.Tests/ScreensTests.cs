/*
 * UI tests that drive the Android client through the home page, the menu, and the screens behind
 * each menu entry, all against the test backend. Each test first seeds accounts and data in the
 * backend's Store, often through a before callback. It then starts the client or signs in, taps
 * through pages with the base class's Tap, Enter, WaitFor and WaitForDialog helpers, and checks
 * the rendered Screen text. Store state is read inside Locked or under lock (Backend.Store) while
 * the client keeps talking to the backend. Tests that change process-wide state, such as private
 * fields set by reflection, TZ or ADMOB_SSV_URL, reset the environment variables in finally
 * blocks.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Library;
using MarcTron.Plugin;
using Plugin.InAppBilling;
using PromotionBackend;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace AndroidApp.Client.Tests
{
    /// <summary>The home page, the menu's services and the screens behind the menu, each from the head's start.</summary>
    public class ScreensTests : ClientTestBase
    {
        /// <summary>Types into the open prompt and answers it.</summary>
        void Answer(string text, string button)
        {
            // The prompt opens asynchronously after the previous tap, so the entry must be waited
            // for before text can be typed into it.
            WaitForDialog();
            // The prompt's only field is found by the dialog's own placeholder, so this helper
            // works for every prompt regardless of its wording.
            FormsScreen.Enter(FormsScreen.Dialog.Placeholder, text);
            Tap(button);
        }

        /// <summary>
        /// Entering another account's code credits 25 coins, links the account to that code's owner
        /// and hides the promo button. Changing the own code is refused for 4 and 9 characters and
        /// for a taken code, and accepted for an 8-character free one.
        /// </summary>
        [Fact]
        public void HomePromoCodeCreditsTheBonusAndHidesItsButtonAndTheOwnCodeChangesOnlyToAFreeOneOf5To8()
        {
            // The parent account must exist before sign-in so that its UniqueId is a valid code to
            // enter.
            var parent = Account("boris@mail.example", "Secret12", "Борис", "Иванов");
            // Starting from 10 coins makes the bonus visible as 10 + 25 = 35 in the store.
            var child = SignedIn(coins: 10);

            FormsScreen.WaitFor("[\uf2b5]");
            Tap("\uf2b5");
            Answer(parent.UniqueId, "Ок");
            Assert.Equal(("Промокод на бонус", "Промокод принят! Начислено 25 монет."), (WaitForDialog().Title, WaitForDialog().Message));
            Tap("Ок");
            // The 35 comes from the 10 starting coins plus the 25 announced in the dialog, and
            // ParentId now holds the code owner's Id.
            Assert.Equal((35m, parent.Id), Locked(s => (child.InApp, child.ParentId)));
            // The button disappears only after the page refreshes behind the closed dialog, so
            // this is polled rather than checked once.
            FormsScreen.WaitUntil(() => !Screen.Contains("[\uf2b5]"));

            // Each case is refused with the same message: "abcd" is under 5 characters,
            // "abcdefghi" is over 8, and the parent's code already exists.
            foreach (var refused in new[] { "abcd", "abcdefghi", parent.UniqueId })
            {
                Tap("\uf303");
                Answer(refused, "Установить");
                Assert.Equal("Промокод не изменён: возможно такой уже есть, либо он короче 5 символов или длиннее 8", WaitForDialog().Message);
                Tap("Ок");
            }
            // The old code is kept so the test can prove that the screen no longer shows it after
            // the change.
            var old = child.UniqueId;
            Tap("\uf303");
            Answer("Anna2026", "Установить");
            Assert.Equal("Промокод изменён!", WaitForDialog().Message);
            Tap("Ок");
            Assert.Equal("Anna2026", Locked(s => child.UniqueId));
            Assert.Contains("Anna2026", Screen);
            Assert.DoesNotContain(old, Screen);

            // The copy button copies the current code, so the clipboard must now hold the new code
            // rather than the old one.
            Tap("\uf0c5");
            Assert.Equal("Скопировано в буфер обмена!", WaitForDialog().Title);
            Assert.Equal("Anna2026", Clipboard.GetTextAsync().Result);
        }

        /// <summary>
        /// Each tile must open its page; the typed tiles must also preset the offer constructor's
        /// OfferType. The test returns home through the menu each time.
        /// </summary>
        [Fact]
        public void HomeTilesOpenWhatTheyName()
        {
            SignedIn();
            foreach (var (tile, shown, type) in new[] { ("Заработать монеты", "[Получить задания]", (OfferType?)null), ("Лайки", "Поставить лайк", OfferType.Like),
                         ("Друзья", "Добавить в друзья", OfferType.Friend), ("Подписчики", "Вступить в группу", OfferType.Group),
                         ("Репосты", "Сделать репост", OfferType.Repost), ("Комментарии", "Прокомментировать", OfferType.Comment) })
            {
                Tap(tile);
                WaitFor(shown);
                // App.OfferConstructor belongs to the UI, so it is read on the UI thread through
                // Phone.Run.
                if (type != null) Assert.Equal(type, Phone.Run(() => App.OfferConstructor.OfferType));
                OpenMenu();
                Tap("Главная");
                // Waiting for the home page text ensures the next tile is tapped on the home page
                // and not on the page that is closing.
                WaitFor("ваш промокод");
            }
        }

        /// <summary>The menu header's red dot (a view with no text) over the bell.</summary>
        bool BellDot() => Phone.Run(() => ((BoxView)typeof(MainMenuView).GetField("ThereIsNotifHighlight", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(((MasterDetailPage)Application.Current.MainPage).Master)).IsVisible);

        /// <summary>
        /// A launch notification stored before the first start is shown as a greeting after
        /// sign-in. The daily bonus can then be taken from the menu only once.
        /// </summary>
        [Fact]
        public void LaunchMessageGreetsAfterSignInAndTheDailyBonusIsTakenOnceFromTheMenu()
        {
            var account = Account("anna@mail.example", "Secret12", coins: 10);
            // launch: true with an empty title marks the message for display at app start, so it
            // is seeded before Start.
            lock (Backend.Store) Backend.Store.Notify(account.Id, "", "Вышла новая версия, обновите приложение", launch: true);
            Start();
            SignIn("anna@mail.example", "Secret12");

            WaitFor("Привет!");
            Assert.Contains("Вышла новая версия, обновите приложение", Screen);
            Tap("Прочитано");
            OpenMenu();
            WaitFor("[забрать ежедневный бонус]");
            Tap("забрать ежедневный бонус");

            WaitFor("Получен бонус за ежедневный вход в приложение!");
            // 15 is the 10 starting coins plus a 5-coin bonus, and DailyBonusAvailable turning
            // false means a second take today is refused.
            Assert.Equal((15m, false), Locked(s => (account.InApp, s.DailyBonusAvailable(account))));
            Tap("Прочитано");
            Assert.DoesNotContain("забрать ежедневный бонус", Screen);
            // The balance is formatted with "N" in the phone's locale so that its separators match
            // the menu's text.
            WaitFor(15m.ToString("N", Phone.Locale));
        }

        [Fact]
        public void TheBellShowsUnreadNotificationsAndTheListShowsThemAndMarksThemRead()
        {
            // Both notifications exist before sign-in, so the first unread fetch already sees two
            // unread ones.
            SignedIn(before: (s, a) =>
            {
                s.Notify(a.Id, "Заказ №1 выполнен", "Заказ №1 выполнен: 5 из 5.");
                s.Notify(a.Id, "Заказ №2 выполнен", "Заказ №2 выполнен: 3 из 3.");
            });
            OpenMenu();
            // The dot is a textless view, so its visibility is read from the menu's private field
            // instead of the screen text.
            FormsScreen.WaitUntil(BellDot);

            Tap("\uF0F3");
            WaitFor("Заказ №2 выполнен");
            var screen = Screen;
            // Notification 2 was created after notification 1 and must be listed above it, so the
            // list is newest first.
            Assert.True(screen.IndexOf("Заказ №2 выполнен") < screen.IndexOf("Заказ №1 выполнен"));
            // Opening the list marks every notification read on the server, including the one that
            // was never tapped.
            Assert.True(Locked(s => s.Notifications.All(n => n.Read)));
            Tap("Заказ №1 выполнен");
            WaitFor("Заказ №1 выполнен: 5 из 5.");
            Tap("Прочитано");
            OpenMenu();
            // After everything is read, the dot must disappear when the menu is shown again.
            FormsScreen.WaitUntil(() => !BellDot());
        }

        /// <summary>
        /// Sets the date on the only DatePicker in the current detail page's title view, on the UI
        /// thread. Single throws if that view holds none or more than one.
        /// </summary>
        void PickDay(DateTime day) => Phone.Run(() =>
        {
            var page = ((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;
            ((Layout<View>)NavigationPage.GetTitleView(page)).Children.OfType<DatePicker>().Single().Date = day;
        });

        /// <summary>
        /// The deposits page lists the picked day's credits in local time with their reasons, and
        /// shows a notice for a day with none.
        /// </summary>
        [Fact]
        public void DepositsListTheChosenDaysCreditsWithTheirReasonsAndSayWhenThereAreNone()
        {
            // A phone three hours east of UTC, where the server's times show three hours later.
            Environment.SetEnvironmentVariable("TZ", "Europe/Moscow");
            // TimeZoneInfo caches the local zone, so the cache must be cleared for the new TZ to
            // be read.
            TimeZoneInfo.ClearCachedData();
            try { DepositsOfTheChosenDay(); }
            finally
            {
                // Restored in finally so that a failed assertion cannot leave later tests in the
                // changed zone.
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }
        }

        void DepositsOfTheChosenDay()
        {
            // The days are built from the UTC date because the seeded deposit times are stored in
            // UTC.
            var today = DateTime.UtcNow.Date;
            SignedIn(before: (s, a) =>
            {
                a.DateCreated = today.AddDays(-3);
                // Credit records a deposit for today, which is the page's default day.
                s.Credit(a, 5, DepositReason.DailyBonus);
                // The deposit at 10:00 UTC two days ago must show as 13:00 on the phone, which is
                // three hours east of UTC.
                s.Deposits.Add(new Deposit { UserId = a.Id, Amount = 7, Reason = DepositReason.TaskCompletion, DateCreated = today.AddDays(-2).AddHours(10) });
                // A negative BlockingPayment deposit is listed as a penalty ("Штраф"); its 11:00
                // UTC time falls on the same picked day.
                s.Deposits.Add(new Deposit { UserId = a.Id, Amount = -3, Reason = DepositReason.BlockingPayment, DateCreated = today.AddDays(-2).AddHours(11) });
            });
            OpenMenu();
            Tap("Начисления");

            // Only today's daily bonus shows before any day is picked; the task completion from
            // two days ago must not.
            WaitFor(EnumsToNames.GetNameOfDepositReason(DepositReason.DailyBonus));
            Assert.DoesNotContain(EnumsToNames.GetNameOfDepositReason(DepositReason.TaskCompletion), Screen);
            PickDay(today.AddDays(-2));
            WaitFor("Штраф");
            // 10:00 UTC + 3 h = 13:00 proves the times are converted to the phone's zone.
            Assert.Contains("13:00", Screen);
            Assert.Contains(EnumsToNames.GetNameOfDepositReason(DepositReason.TaskCompletion), Screen);
            Assert.DoesNotContain(EnumsToNames.GetNameOfDepositReason(DepositReason.DailyBonus), Screen);
            // Nothing was seeded for yesterday, so the page must show its empty-day notice and
            // drop the previous day's rows.
            PickDay(today.AddDays(-1));
            WaitFor("За выбранный день нет начислений");
            Assert.DoesNotContain("Штраф", Screen);
        }

        /// <summary>
        /// The referrals page lists only the accounts whose ParentId is the signed-in account, with
        /// the count and each referral's reward.
        /// </summary>
        [Fact]
        public void ReferralsListTheAccountsThatEnteredTheCodeWithTheirTotals()
        {
            SignedIn(before: (s, parent) =>
            {
                // Two referrals are seeded: the first earns the parent 3 coins and the second
                // earns 2.
                foreach (var (first, coins) in new[] { ("Иван", 3m), ("Олег", 2m) })
                {
                    var child = s.NewAccount(first, "Сидоров");
                    child.ParentId = parent.Id;
                    // Passing child.Id ties each reward deposit to its referral, and the detail
                    // view sums the rewards per referral.
                    s.Credit(parent, coins, DepositReason.ReferalReward, child.Id);
                }
                // An account linked to some other random parent must stay out of the list and out
                // of the count.
                s.NewAccount("Чужой", "Реферал").ParentId = Guid.NewGuid().ToString();
            });
            OpenMenu();
            Tap("Рефералы");

            WaitFor("Олег Сидоров");
            // Line endings are normalized so the label and its value compare as separate lines;
            // the count is 2 because the third account belongs to another parent.
            Assert.Contains("Всего рефералов:\n2\n", Screen.Replace(Environment.NewLine, "\n"));
            Assert.DoesNotContain("Чужой", Screen);
            Tap("Иван Сидоров");
            WaitFor("Начислено монет за реферала:");
            // The registration date appears in the page's own dd:MM:yyyy form; the referrals were
            // created today in UTC.
            Assert.Contains("Дата регистрации: " + DateTimeOffset.UtcNow.ToString("dd:MM:yyyy"), Screen);
            // The labels are read directly so the test can require the reward 3 on the line right
            // after its caption.
            Assert.Contains("за реферала:\n3", Phone.Run(() => FormsScreen.Shown<Label>().Select(l => l.Text).First(t => t?.Contains("за реферала") == true)));
        }

        /// <summary>
        /// The chat shows seeded and newly arrived messages on the UI thread. Sending is refused
        /// when signed out and does nothing with empty text, tapping a message files a complaint,
        /// and a send fails once the backend is gone.
        /// </summary>
        [Fact]
        public void ChatShowsNewMessagesAndSendingNeedsSignInAndTextAndAMessageCanBeReported()
        {
            // The account exists, but the client is not signed in, so the first sending attempt
            // runs signed out.
            Account("anna@mail.example", "Secret12");
            lock (Backend.Store) Backend.Store.Chat.Add(new DataTransferObjectsLib.ChatMessageDto { Id = 1, SenderId = "x", SenderName = "Борис", Message = "Всем привет", DateCreated = DateTimeOffset.UtcNow });
            Start();
            OpenMenu();
            Tap("Чат");
            WaitFor("Всем привет");
            FormsScreen.Enter("Сообщение", "Я тут");
            // Sending while signed out must raise the sign-in dialog and must not post the
            // message.
            Tap("➤");
            Assert.Equal("Не авторизован", WaitForDialog().Title);
            Tap("Отмена");

            OpenMenu();
            Tap("Войти");
            SignIn("anna@mail.example", "Secret12");
            WaitFor("ваш промокод");
            OpenMenu();
            Tap("Чат");
            WaitFor("Всем привет");
            // The send button is tapped with an empty field; the store check below proves that
            // nothing was added.
            Tap("➤");
            FormsScreen.Enter("Сообщение", "Привет, Борис!");
            Tap("➤");
            WaitFor("Привет, Борис!");
            Assert.Equal(new[] { "Всем привет", "Привет, Борис!" }, Locked(s => s.Chat.Select(m => m.Message).ToArray()));
            var offMainThread = false;
            // Every change to ReceivedMessages records whether it arrived off the UI thread.
            Phone.Run(() => ((ChattingPage)((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage).ReceivedMessages.CollectionChanged +=
                (s, e) => offMainThread |= !Phone.IsUiThread);
            // The message is added on the server only, so it can reach the page only through the
            // client's own fetching.
            lock (Backend.Store) Backend.Store.Chat.Add(new DataTransferObjectsLib.ChatMessageDto { Id = 3, SenderId = "x", SenderName = "Борис", Message = "Спам спам", DateCreated = DateTimeOffset.UtcNow });
            WaitFor("Спам спам");
            // The collection bound to the UI must only change on the UI thread.
            Assert.False(offMainThread);

            Tap("Спам спам");
            Assert.Equal("Отправить жалобу", WaitForDialog().Title);
            Tap("Да");
            FormsScreen.WaitUntil(() => FormsScreen.Dialog?.Title == "Спасибо!");
            // The complaint's TargetId is the tapped message's Id 3 as a string, with kind
            // "message".
            Assert.Equal("3", Locked(s => s.Complaints.Single(c => c.Kind == "message").TargetId));
            Tap("Хорошо!");

            // With the backend disposed, the next send fails and must end in the network error
            // message.
            Backend.Dispose();
            FormsScreen.Enter("Сообщение", "Ты тут?");
            Tap("➤");
            Assert.Equal("Не удалось отправить сообщение, возможно проблемы с сетью", WaitForDialog().Message);
        }

        /// <summary>
        /// Support lists the FAQ, and mailing support opens a mailto link whose subject is the
        /// account Id.
        /// </summary>
        [Fact]
        public void SupportListsTheFaqAndTheMailButtonOpensAMailToSupport()
        {
            var account = SignedIn();
            OpenMenu();
            Tap("Техподдержка");
            WaitFor("Что такое резерв?");
            Tap("Что такое резерв?");
            WaitFor("При запуске заказа его бюджет переходит в резерв.");
            Tap("Прочитано");

            Tap("Написать в поддержку");
            Assert.Equal("Поддержка", WaitForDialog().Title);
            Tap("Да");
            // Launcher.Opened records every opened URI, so the mailto link is awaited there.
            FormsScreen.WaitUntil(() => Launcher.Opened.Any(u => u.Scheme == "mailto"));
            // The query holds only the subject, so the mail carries the sender's account Id.
            Assert.Equal("?subject=" + account.Id, Launcher.Opened.Last(u => u.Scheme == "mailto").Query);
        }

        /// <summary>
        /// The theme choice is saved and survives a restart. The password changes only once all
        /// fields are filled, the new password is typed the same twice, and the old one is right;
        /// each failed check shows its own message.
        /// </summary>
        [Fact]
        public void SettingsKeepTheThemeAndChangeThePasswordOnlyWithAllFieldsTheSameNewTwiceAndTheRightOldOne()
        {
            var account = SignedIn();
            OpenMenu();
            Tap("Настройки");
            // This switch must both store "Dark" under UserTheme and apply it at once to
            // Application.Current.UserAppTheme.
            Tap("\uf186");
            Assert.Equal(("Dark", OSAppTheme.Dark), (Preferences.Get("UserTheme", null), Phone.Run(() => Application.Current.UserAppTheme)));

            // The empty form is the first check, so it is refused before the other rules are
            // tested.
            Tap("Подтвердить");
            Assert.Equal("Не все требуемые для смены пароля поля заполнены", WaitForDialog().Message);
            Tap("Ок");
            FormsScreen.Enter("Старый пароль", "Secret99");
            FormsScreen.Enter("Новый пароль", "Better12");
            FormsScreen.Enter("Повторить новый пароль", "Better13");
            Tap("Подтвердить");
            Assert.Equal("Новые пароли не совпадают", WaitForDialog().Message);
            Tap("Ок");
            FormsScreen.Enter("Повторить новый пароль", "Better12");
            Tap("Подтвердить");
            // The new passwords match now, so the refusal can only come from the wrong old
            // password ("Secret99").
            Assert.Equal("Неверный текущий пароль", WaitForDialog().Message);
            Tap("Ок");
            FormsScreen.Enter("Старый пароль", "Secret12");
            Tap("Подтвердить");
            Assert.Equal("Пароль изменён", WaitForDialog().Message);
            // Store.Verify checks the stored hash, so the server really holds the new password.
            Assert.True(Locked(s => Store.Verify("Better12", account.PasswordHash)));

            // The restart reuses the saved session and must restore the dark theme from
            // Preferences.
            Start();
            WaitFor("ваш промокод");
            Assert.Equal(OSAppTheme.Dark, Phone.Run(() => Application.Current.UserAppTheme));
        }

        /// <summary>
        /// About shares a text with the own code and opens the store pages and the Telegram link.
        /// </summary>
        [Fact]
        public void AboutSharesTheOwnCodeAndOpensTheStoreAndTheLinks()
        {
            var account = SignedIn();
            OpenMenu();
            Tap("О приложении");
            Tap("Поделиться приложением");
            FormsScreen.WaitUntil(() => Share.Shared.Any());
            // The trailing space proves the whole code is in the text and not only a prefix of it.
            Assert.Contains("промокод: " + account.UniqueId + " ", Share.Shared.Last());

            // URIs opened earlier are skipped, so only the three taps below are compared.
            var opened = Launcher.Opened.Count;
            foreach (var row in new[] { "Оценить приложение", "Приложения разработчика", "Мы в Telegram" })
                Tap(row);
            FormsScreen.WaitUntil(() => Launcher.Opened.Count == opened + 3);
            // The store links are compared by path and the Telegram link by host.
            Assert.Equal(new[] { "/store/apps/details", "/store/apps/developer", "t.me" },
                Launcher.Opened.Skip(opened).Select(u => u.Host == "t.me" ? u.Host : u.AbsolutePath));
            Tap("Политика конфиденциальности и Правила");
            WaitFor("Сервис хранит email");
        }

        /// <summary>
        /// Products are listed from the billing store in a fixed order. A cancelled purchase
        /// credits nothing, and on start only the lost purchase whose token the backend confirmed
        /// is credited and consumed.
        /// </summary>
        [Fact]
        public void BuyingCoinsListsTheStoresProductsEndsUnpaidAndCreditsOnlyALostPurchaseTheStoreConfirmedOnce()
        {
            var store = CrossInAppBilling.Current;
            var confirmed = new InAppBillingPurchase { Id = "GPA.1", ProductId = "coins300", PurchaseToken = "token-300", State = PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow };
            var unconfirmed = new InAppBillingPurchase { Id = "GPA.2", ProductId = "coins1000", PurchaseToken = "made-up", State = PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow };
            // The token is confirmed on the backend before sign-in, because the client checks
            // owned purchases when it starts.
            Backend.ConfirmPurchase(confirmed.PurchaseToken, confirmed.ProductId);
            store.AddOwnedPurchase(confirmed);
            store.AddOwnedPurchase(unconfirmed);
            var account = SignedIn(coins: 10);

            // Consumption happens only after the backend credits the purchase, so it marks when
            // the credit is done: 310 = 10 + 300, with one recorded purchase.
            FormsScreen.WaitUntil(() => confirmed.ConsumptionState == ConsumptionState.Consumed);
            Assert.Equal((310m, 1), Locked(s => (account.InApp, s.Purchases.Count)));
            Tap("Пополнить баланс");
            WaitFor("Горсть монет");
            var screen = Screen;
            // Ordering the names by their position on screen must give back the same array, so the
            // products appear in this order.
            Assert.Equal(new[] { "Сундук монет", "Мешок монет", "Кошелёк монет", "Горсть монет" },
                new[] { "Сундук монет", "Мешок монет", "Кошелёк монет", "Горсть монет" }.OrderBy(screen.IndexOf));
            Assert.Contains("449,00 ₽", screen);
            Assert.Contains("+100", screen);

            Tap("Мешок монет");
            // The billing store ends this purchase unpaid, so the client shows the cancel dialog.
            Assert.Equal(("Отменено", "Покупка не совершена"), (WaitForDialog().Title, WaitForDialog().Message));
            Tap("Ок");
            // The pause gives any late credit time to happen before the test asserts that there
            // was none.
            Thread.Sleep(500);
            Assert.Equal((310m, 1), Locked(s => (account.InApp, s.Purchases.Count)));
            // The unconfirmed purchase stays unconsumed, so it is not lost from the store.
            Assert.Equal(ConsumptionState.NoYetConsumed, unconfirmed.ConsumptionState);
        }

        /// <summary>
        /// Watching the ad to the end is credited by the backend's reward endpoint. After the last
        /// allowed view of the day the ad button disappears and the server reports no ad.
        /// </summary>
        [Fact]
        public void ARewardedVideoWatchedToTheEndIsCreditedByTheServerUpToTheDailyCount()
        {
            // A new process holds no loaded ad; the ad network calls the backend's reward address.
            typeof(RewardedAds).GetField("_adUnit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CrossMTAdmob.Current, null);
            // The ad network's server-side callback is pointed at the backend's reward endpoint.
            Environment.SetEnvironmentVariable("ADMOB_SSV_URL", Backend.Url + "/api/userapi/AdMobReward");
            try
            {
                var account = SignedIn(coins: 10, before: (s, a) =>
                {
                    // AdViewsPerDay − 1 earlier views are seeded, so this watch is the last one
                    // allowed today.
                    for (var i = 0; i < Store.AdViewsPerDay - 1; i++) s.AdRewards[a.Id + ":earlier" + i] = DateTimeOffset.UtcNow;
                });
                // The home page's ad check runs once a minute for the whole process, so the ad may come a minute later.
                FormsScreen.WaitFor("[\uf03d]", 70);
                Tap("\uf03d");
                Assert.Equal("Просмотр объявления", WaitForDialog().Title);
                Tap("Ок");
                // 20 = 10 starting coins + a 10-coin reward.
                WaitFor(20m.ToString("N", Phone.Locale));
                Assert.Equal((20m, Store.AdViewsPerDay), Locked(s => (account.InApp, s.AdViewsToday(account))));

                Assert.DoesNotContain("\uf03d", Screen);
                // The server itself must now deny another ad, not only the page.
                Assert.False(global::Utils.IsRewardedAdAvailableRequest.IsRewardedAdAvailable(MainMdp.Client.Id, MainMdp.Client.JwtToken, MainMdp.MainUri).Result);
            }
            finally
            {
                // Cleared in finally so that later tests do not send rewards to this backend.
                Environment.SetEnvironmentVariable("ADMOB_SSV_URL", null);
            }
        }
    }
}
