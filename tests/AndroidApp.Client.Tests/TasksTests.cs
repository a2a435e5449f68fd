/*
 * Tests the earn-coins tasks page end to end: orders made by the Olga account become tasks for the
 * Ivan account, who links VK, performs each action on the VK site inside the task browser, and
 * returns. The client then checks the action on VK and claims it from the backend. The constructor
 * starts a VK server, creates both users there and both accounts in the backend, and clears the
 * static offer filter. Helpers build VK links, open the page, and watch the cards' button texts
 * and the store's completions.
 */
using System;
using System.Linq;
using Library;
using PromotionBackend;
using VkStandIn;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace AndroidApp.Client.Tests
{
    /// <summary>The "Заработать монеты" page against the backend and VK stand-ins: other users' orders as tasks, done on the VK site.</summary>
    public class TasksTests : ClientTestBase, IDisposable
    {
        /// <summary>
        /// VK user ids and access tokens returned when the constructor creates the two VK users.
        /// </summary>
        readonly long OlgaVk, IvanVk;
        readonly string IvanVkToken, OlgaVkToken;
        readonly Account Olga, Ivan;

        public TasksTests()
        {
            UseVk(VkServer.Start(0));
            // App.OfferType is static and outlives a test, so it is cleared to keep a filter
            // picked in another test from hiding tasks.
            App.OfferType = OfferType.None;
            var olga = VkAdmin("user", ("first_name", "Ольга"), ("sex", 1));
            (OlgaVk, OlgaVkToken) = ((long)olga["id"], (string)olga["access_token"]);
            var ivan = VkAdmin("user", ("first_name", "Иван"), ("sex", 2), ("password", "vkpass1"));
            (IvanVk, IvanVkToken) = ((long)ivan["id"], (string)ivan["access_token"]);
            Olga = Account("olga@mail.example", "Secret12", "Ольга", coins: 100);
            Ivan = Account("ivan@mail.example", "Secret12", "Иван", coins: 0);
        }

        /// <summary>
        /// Listing IDisposable again on this class makes this new method the one xUnit calls; it
        /// runs the base cleanup and then stops the VK server.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            Vk.Dispose();
        }

        /// <summary>The link of a new post or photo of Olga's; "post reply" / "photo reply": of her comment under it.</summary>
        string PostLink(string kind = "post")
        {
            // "post reply" and "photo reply" use their first word as the item kind.
            var what = kind.Split(' ')[0];
            var id = VkAdmin(what, ("owner_id", OlgaVk), ("text", "Моя запись"))["id"];
            // Posts use the wall path and photos their own path; for example, owner 7 and item 3
            // give /wall7_3.
            var link = $"{Vk.Url}/{(what == "post" ? "wall" : what)}{OlgaVk}_{id}";
            if (!kind.EndsWith("reply")) return link;
            // The comment is posted with Olga's token through the VK site's form endpoint.
            var comment = PostForm($"{Vk.Url}/site/comment?access_token={OlgaVkToken}", ("owner_id", OlgaVk), ("item_id", id), ("type", what), ("message", "Мой комментарий"));
            // The reply query names the comment, so the task targets the comment rather than the
            // post.
            return $"{link}?reply={comment["response"]["comment_id"]}";
        }

        /// <summary>Ivan signs in with email and opens the tasks page.</summary>
        void OpenTasks()
        {
            Start();
            SignIn("ivan@mail.example", "Secret12");
            WaitFor("ваш промокод");
            OpenMenu();
            Tap("Заработать монеты");
            WaitFor("[Получить задания]");
        }

        /// <summary>Ivan opens the tasks page and links his VK on the VK sign-in page it shows.</summary>
        void OpenTasksWithVk()
        {
            OpenTasks();
            Tap("Получить задания");
            SignInOnVkPage(IvanVk);
            WaitFor("[Получить актуальные задания]");
        }

        /// <summary>Taps the fetch button and waits until the list was fetched again.</summary>
        void GetTasks()
        {
            var button = FormsScreen.Shown<Xamarin.Forms.Button>().Single(b => b.Text == "Получить актуальные задания");
            var fetching = false;
            // The flag records that the fetch really started, so the enabled check cannot pass on
            // the button's state from before the tap.
            button.PropertyChanged += (s, e) => fetching |= button.Text == "Получение списка...";
            Tap(button.Text);
            FormsScreen.WaitUntil(() => fetching && button.IsEnabled);
        }

        /// <summary>The report button of a card turns into the green check mark once the task is accepted.</summary>
        static int Marks => FormsScreen.Shown<Xamarin.Forms.Button>().Count(b => b.Text == "\uf058");

        /// <summary>
        /// Every card has one report button, in the unaccepted or the accepted form, so counting
        /// both counts the cards.
        /// </summary>
        static int Cards => FormsScreen.Shown<Xamarin.Forms.Button>().Count(b => b.Text is "\uf057" or "\uf058");

        /// <summary>Taps the action's button on the VK page in the task browser and waits until VK's answer page is loaded.</summary>
        void DoOnVk(string action)
        {
            WaitFor("[" + action + "]");
            var page = Phone.Run(() => ((Xamarin.Forms.NavigationPage)((Xamarin.Forms.FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail).CurrentPage);
            var loaded = false;
            ((VkTaskBrowser)page).WebView.Navigated += (s, e) => loaded = true;
            Tap(action);
            FormsScreen.WaitUntil(() => loaded);
        }

        /// <summary>
        /// Polls the store under its lock until a completion exists for the offer.
        /// </summary>
        void Claims(Offer offer) => FormsScreen.WaitUntil(() => { lock (Backend.Store) return Backend.Store.Completions.Any(c => c.OfferId == offer.Id); });

        /// <summary>
        /// A like done on VK is credited after returning: the performer gets 4, his parent 0.4, and
        /// the orderer pays 4 and sees the completion in her order report.
        /// </summary>
        [Fact]
        public void LikingThePostOnVkAndReturningCreditsTheRewardAndClosesTheOrder()
        {
            var parent = Account("petr@mail.example", "Secret12", "Пётр", coins: 0);
            // The parent link lets the test check the referral share of the reward.
            lock (Backend.Store) Ivan.ParentId = parent.Id;
            var offer = Order(Olga, OfferType.Like, PostLink(), count: 1, price: 4);
            OpenTasksWithVk();
            // Signing in on VK's page stores the performer's VK id on his account.
            lock (Backend.Store) Assert.Equal(IvanVk, Ivan.VkId);

            // He quits and starts the client again: its web view still holds his VK sign-in.
            Start();
            WaitFor("ваш промокод");
            // The VK sign-in kept in the web view must be recognized after the restart.
            FormsScreen.WaitUntil(() => MainMdp.VkUser.IsAuthorized);
            OpenMenu();
            Tap("Заработать монеты");
            WaitFor("[Получить задания]");
            Tap("Получить задания");
            WaitFor("[Получить актуальные задания]");
            Assert.Contains("4 \uf51e\nПоставить лайк", Screen);

            Tap("Поставить лайк");
            DoOnVk("Нравится");
            Assert.Contains("♥ 1", Screen);
            Tap("<");
            FormsScreen.WaitUntil(() => Marks == 1);
            Tap("\uf058");
            WaitFor("Уже выполнено");
            Assert.Contains("Начислено 4 монет", Screen);
            Tap("Прочитано");

            lock (Backend.Store)
            {
                // 4 goes to the performer and 0.4 to his parent, a tenth of the 4-coin price.
                Assert.Equal((4m, 0.4m), (Ivan.InApp, parent.InApp));
                // 100 − 4 = 96, and nothing stays reserved because the order is complete.
                Assert.Equal((96m, 0m), (Olga.InApp, Olga.Reserved));
                Assert.Equal((1, Store.Done), (offer.CountOfCompleted, offer.Status));
            }
            OpenMenu();
            WaitFor(4m.ToString("N", Phone.Locale));

            // Olga sees Ivan's completion in her order's report.
            Tap("Настройки");
            Tap("Выход");
            WaitForDialog();
            Tap("Выйти");
            SignIn("olga@mail.example", "Secret12");
            WaitFor("ваш промокод");
            OpenMenu();
            Tap("Мои заказы");
            WaitFor("Выполнено: 1/1");
            Tap("Поставить лайк\n\nВыполнено: 1/1");
            WaitFor(Ivan.Id);
            Assert.Contains("Выполнено (", Screen);
        }

        /// <summary>
        /// Leaving VK without liking must not mark the card, credit anything, or release the
        /// reserve.
        /// </summary>
        [Fact]
        public void ReturningWithoutDoingTheTaskClaimsNothing()
        {
            var offer = Order(Olga, OfferType.Like, PostLink(), price: 4);
            OpenTasksWithVk();
            Tap("Поставить лайк");
            WaitFor("[Нравится]");
            Tap("<");
            // The check starts on return, so the test waits for the card to be idle before
            // asserting that nothing happened.
            FormsScreen.WaitUntil(() => !((VkTaskViewModel)FormsScreen.Shown<Xamarin.Forms.Button>().First(b => b.Text == "\uf057").BindingContext).IsBusy);

            Assert.Equal(0, Marks);
            Assert.DoesNotContain("Результат", Screen);
            lock (Backend.Store) Assert.Equal((0m, 0, 4m), (Ivan.InApp, offer.CountOfCompleted, Olga.Reserved));
        }

        /// <summary>
        /// Every task kind, on posts, photos and comments, counts only after its action was done on
        /// VK, and the reward is then credited.
        /// </summary>
        [Theory]
        [InlineData(OfferType.Friend, "Добавить в друзья")]
        [InlineData(OfferType.Group, "Вступить в группу")]
        [InlineData(OfferType.Comment, "Отправить")]
        [InlineData(OfferType.Repost, "Поделиться")]
        [InlineData(OfferType.Like, "Нравится", "photo")]
        [InlineData(OfferType.Comment, "Отправить", "photo")]
        [InlineData(OfferType.Repost, "Поделиться", "photo")]
        [InlineData(OfferType.Like, "Нравится комментарий", "post reply")]
        [InlineData(OfferType.Like, "Нравится комментарий", "photo reply")]
        public void EachKindOfTaskIsCheckedOnVkBeforeItIsClaimed(OfferType type, string action, string kind = "post")
        {
            // Friend orders point at the profile, group orders at a new group, and the rest at a
            // new post, photo or comment.
            var link = type == OfferType.Friend ? $"{Vk.Url}/id{OlgaVk}"
                : type == OfferType.Group ? $"{Vk.Url}/club{VkAdmin("group", ("name", "Клуб Ольги"))["id"]}" : PostLink(kind);
            var offer = Order(Olga, type, link, comment: type == OfferType.Comment ? "Напишите, что думаете" : null);
            OpenTasksWithVk();
            Tap(EnumsToNames.GetNameOfOfferType(type));
            // Comment orders first show the orderer's instruction, which must be dismissed before
            // VK's form appears.
            if (type == OfferType.Comment)
            {
                WaitFor("Ольга: Напишите, что думаете");
                Tap("Прочитано");
                WaitFor("[" + action + "]");
                // "message" is the VK form's field for the comment text.
                FormsScreen.Enter("message", "Хорошая запись");
            }
            DoOnVk(action);
            Tap("<");
            Claims(offer);

            FormsScreen.WaitUntil(() => Marks == 1);
            lock (Backend.Store)
            {
                Assert.Equal(5m, Ivan.InApp);
                // The posted comment text is placed in moderation for this offer.
                if (type == OfferType.Comment) Assert.Equal("Хорошая запись", Backend.Store.Moderation.Single(m => m.OfferId == offer.Id).Text);
            }
        }

        /// <summary>
        /// The list leaves out orders for women, posts the performer already liked on VK, and after
        /// picking a type it holds that type only.
        /// </summary>
        [Fact]
        public void TheListHoldsOnlyTasksOfTheChosenTypeForHisSexThatHeHasNotDoneOnVk()
        {
            var liked = PostLink();
            Order(Olga, OfferType.Like, liked);
            // This order targets women, so the male user (sex 2) must not see it.
            Order(Olga, OfferType.Like, PostLink(), gender: Gender.WOMAN);
            Order(Olga, OfferType.Friend, $"{Vk.Url}/id{OlgaVk}");
            Order(Olga, OfferType.Group, $"{Vk.Url}/club{VkAdmin("group", ("name", "Клуб"))["id"]}");
            // The owner id and item id are cut from the wall link, for example /wall7_3 gives "7"
            // and "3".
            var post = liked.Split("/wall")[1].Split('_');
            // The post is liked on VK before the page opens, so this task must be left out.
            PostForm($"{Vk.Url}/site/like?access_token={IvanVkToken}", ("owner_id", post[0]), ("item_id", post[1]));
            OpenTasksWithVk();
            // Only the friend and group tasks remain.
            Assert.Equal(2, Cards);
            Assert.Contains("Добавить в друзья", Screen);
            Assert.Contains("Вступить в группу", Screen);

            Tap("Любые задания");
            WaitFor("Я хочу получать задания:");
            Tap("Добавить в друзья");
            Tap("Готово!");
            WaitFor("[Получить актуальные задания]");
            GetTasks();
            // The picked type is kept in the static App.OfferType.
            Assert.Equal(OfferType.Friend, App.OfferType);
            Assert.DoesNotContain("Поставить лайк", Screen);
            Assert.DoesNotContain("Вступить в группу", Screen);
            Assert.Equal(1, Cards);
        }

        /// <summary>
        /// Skipping a task records a Skipping complaint and keeps the task out of later fetches.
        /// </summary>
        [Fact]
        public void ASkippedTaskLeavesTheListForGood()
        {
            var offer = Order(Olga, OfferType.Like, PostLink());
            OpenTasksWithVk();
            Assert.Equal(1, Cards);
            Tap("\uf059");
            WaitFor("О заданиях");
            Tap("Прочитано");

            // The report button asks whether to complain about the order, which offers the plain
            // skip used here.
            Tap("\uf057");
            Assert.Equal($"Пожаловаться на заказ №{offer.Id}?", WaitForDialog().Title);
            Tap("Просто пропустить");
            WaitFor("Задание пропущено и больше не будет показано");
            Tap("Прочитано");
            Assert.Equal(0, Cards);
            lock (Backend.Store) Assert.Equal(ReportOfferReason.Skipping, Backend.Store.Complaints.Single().Reason);

            // The list is fetched again from the server, and the skipped task must still be
            // absent.
            GetTasks();
            Assert.Equal(0, Cards);
        }

        [Fact]
        public void WithoutTheServersVkSignInPageTheTasksPageSaysSo()
        {
            OpenTasks();
            Backend.Dispose();

            Tap("Получить задания");
            // With the backend gone, the VK sign-in page cannot be fetched and the server error
            // message appears.
            Assert.Equal(MainMdp.SERVERERRORMESSAGE, WaitForDialog().Message);
        }

        [Fact]
        public void WhenTheServerNoLongerHoldsHisVkTheTasksPageAsksForTheVkSignInAgain()
        {
            Order(Olga, OfferType.Like, PostLink());
            OpenTasksWithVk();
            // Clearing VkId makes the server no longer link this account to a VK user.
            lock (Backend.Store) Ivan.VkId = 0;

            Tap("Получить актуальные задания");
            SignInOnVkPage(IvanVk);
            FormsScreen.WaitUntil(() => { lock (Backend.Store) return Ivan.VkId == IvanVk; });
            // The card must return, and VK's sign-in page must be gone once the link is restored.
            FormsScreen.WaitUntil(() => Cards == 1 && !Screen.Contains("Вход ВКонтакте"));
        }
    }
}
