/*
 * UI tests for starting signed out, registering and signing in with email, restoring and dropping
 * the saved session, resetting the password, refreshing the balance, and adding email to a VK-only
 * account. Each test seeds the backend store, starts the client with Start, drives pages through
 * the base class helpers, and checks the screen text and the store.
 */
using System;
using System.Linq;
using System.Threading;
using VkStandIn;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace AndroidApp.Client.Tests
{
    public class StartAndSignInTests : ClientTestBase
    {
        [Fact]
        public void FirstStartShowsTheSignInPage()
        {
            // With no saved session, the first start lands on the sign-in page and the menu shows
            // the signed-out state.
            Start();

            Assert.Contains("Войти через ВКонтакте", Screen);
            Assert.Contains("Вход / регистрация c email", Screen);
            OpenMenu();
            Assert.Contains("Не авторизован", Screen);
            Assert.Contains("[Войти]", Screen);
        }

        [Fact]
        public void MenuEntriesThatNeedSignInAskForIt()
        {
            Start();
            OpenMenu();
            // "Мои заказы" needs an account, so when signed out it must ask for sign-in instead of
            // opening.
            Tap("Мои заказы");

            WaitFor("Требуется авторизация");
            Assert.Contains("Не авторизован", Screen);
        }

        [Fact]
        public void RegistrationRefusesMissingFieldsOnThePageAndShowsTheServersAnswer()
        {
            Start();
            Tap("Вход / регистрация c email");
            Tap("Регистрация с email");
            FormsScreen.Enter("Пароль", "Secret12");
            FormsScreen.Enter("ваш эл. адрес", "ivan.mail.example");
            // The name is still empty, so the page refuses locally: no dialog opens.
            Tap("Зарегистрироваться!");
            Assert.Null(FormsScreen.Dialog);

            FormsScreen.Enter("Как Вас зовут?", "Иван");
            Tap("Зарегистрироваться!");
            // An address without @ is refused by naming the email field's hint, and no account
            // reaches the store.
            Assert.Contains("«ваш эл. адрес (mail@example.com)»", Screen);
            Assert.Null(FormsScreen.Dialog);
            Assert.Empty(Backend.Store.Accounts);

            FormsScreen.Enter("ваш эл. адрес", "ivan@mail.example");
            Tap("Зарегистрироваться!");
            var answer = WaitForDialog();
            Assert.Equal(("Результат", "Регистрация прошла успешно! Теперь вы можете войти с вашим email и паролем."), (answer.Title, answer.Message));
            // The account is stored with the entered first name.
            Assert.Equal("Иван", Backend.Store.ByEmail("ivan@mail.example").FirstName);

            Tap("Ок!");
            FormsScreen.Enter("ваш эл. адрес", "ivan2@mail.example");
            // A too short password is refused by the server: the message differs from the success
            // text and no account is created.
            FormsScreen.Enter("Пароль", "short");
            Tap("Зарегистрироваться!");
            Assert.NotEqual(answer.Message, WaitForDialog().Message);
            Assert.Null(Backend.Store.ByEmail("ivan2@mail.example"));
        }

        [Fact]
        public void SignInWithEmailOpensTheHomePageAndTheMenuShowsTheAccount()
        {
            var account = Account("anna@mail.example", "Secret12", coins: 120);
            Start();
            SignIn("anna@mail.example", "Secret12");

            WaitFor("ваш промокод");
            Assert.Contains("Анна Петрова", Screen);
            Assert.Contains(account.UniqueId, Screen);
            OpenMenu();
            Assert.Contains("anna@mail.example", Screen);
            // The balance is formatted with "N" in the phone's locale so that it matches the menu.
            Assert.Contains(120m.ToString("N", Phone.Locale), Screen);
            Assert.DoesNotContain("[Войти]", Screen);
        }

        [Fact]
        public void AWrongPasswordShowsTheServersError()
        {
            Account("anna@mail.example", "Secret12");
            Start();
            SignIn("anna@mail.example", "Wrong123");

            var alert = WaitForDialog();
            Assert.Equal(("Ошибка", "Неверный email или пароль"), (alert.Title, alert.Message));
            Tap("Ок");
            // After the error, the page still offers sign-in.
            Assert.Contains("[Войти]", Screen);
        }

        [Fact]
        public void TheNextStartRestoresTheSavedSession()
        {
            SignedIn();

            // A second Start relaunches the client, which must reuse the saved session without
            // signing in again.
            Start();
            WaitFor("ваш промокод");
            OpenMenu();
            Assert.Contains("anna@mail.example", Screen);
        }

        [Fact]
        public void SignOutReturnsToTheSignInPageAndForgetsTheSession()
        {
            SignedIn();
            // The sign-in's balance refreshes (each saves the session) come back before a user reaches the settings.
            Thread.Sleep(1000);
            OpenMenu();
            Tap("Настройки");
            Tap("Выход");
            Assert.Equal("Необходимо подтвердить действие", WaitForDialog().Title);
            Tap("Выйти");

            WaitFor("Вход / регистрация c email");
            OpenMenu();
            Assert.Contains("Не авторизован", Screen);
            // After sign-out a relaunch must open the sign-in page, so the saved session was
            // dropped.
            Start();
            Assert.Contains("Вход / регистрация c email", Screen);
        }
    
        [Fact]
        public void ResetPasswordShowsTheServersAnswer()
        {
            Account("anna@mail.example", "Secret12");
            Start();
            Tap("Вход / регистрация c email");
            Tap("Не могу вспомнить пароль");
            Assert.Equal("Сброс пароля", WaitForDialog().Title);
            FormsScreen.Enter("Введите свой email", "anna@mail.example");
            Tap("Ок");

            // The prompt is replaced by the server's answer, so the test polls until that message
            // appears.
            FormsScreen.WaitUntil(() => FormsScreen.Dialog?.Message == "Новый пароль отправлен на anna@mail.example");
            // Exactly one mail is sent, and it goes to the entered address.
            Assert.Equal("anna@mail.example", Backend.Store.Mails.Single().To);
        }

        [Fact]
        public void TheRefreshIconUpdatesTheMenuBalance()
        {
            var account = SignedIn();
            OpenMenu();
            // The first shown balance is awaited so that the later change cannot be mixed up with
            // loading.
            WaitFor(120m.ToString("N", Phone.Locale));
            // The pause lets pending refreshes finish, so none of them picks up the new value on
            // its own.
            Thread.Sleep(500);
            // Only the server's value changes; the menu may show 150 only after the refresh tap.
            lock (Backend.Store) account.InApp = 150;
            Assert.DoesNotContain(150m.ToString("N", Phone.Locale), Screen);

            Tap("\uF2F1");
            WaitFor(150m.ToString("N", Phone.Locale));
        }

        [Fact]
        public void AnAccountWithoutEmailSetsEmailAndPassword()
        {
            // Port 0 lets the VK server take any free port, and using stops it at the end of the
            // test.
            using var vk = VkServer.Start(0);
            UseVk(vk);
            VkAdmin("user", ("id", 501), ("first_name", "Olga"), ("last_name", "Orlova"), ("password", "vkpass1"));
            Start();
            Tap("Войти через ВКонтакте");
            SignInOnVkPage(501);
            WaitFor("ваш промокод");
            // The account made through VK has no email yet, so email and password are set from the
            // menu.
            SetEmail("olga@mail.example", "Secret12");

            FormsScreen.WaitUntil(() => FormsScreen.Dialog?.Title == "Установка email");
            Assert.Equal("Email и пароль установлены. Теперь вы можете входить по email.", FormsScreen.Dialog.Message);
            // A single account proves that the email was added to the VK account and no new
            // account was created.
            Assert.Equal("olga@mail.example", Backend.Store.Accounts.Single().Email);
            Tap("Ок");
            OpenMenu();
            Assert.DoesNotContain("Установить email и пароль", Screen);
        }
    }
}
