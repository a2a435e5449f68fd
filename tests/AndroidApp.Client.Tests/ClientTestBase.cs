using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading;
using Android.Emulator;
using Library;
using Newtonsoft.Json.Linq;
using PromotionBackend;
using Rg.Plugins.Popup.Services;
using VkStandIn;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidApp.Client.Tests
{
    /// <summary>Starts the client through its Android head on the stand-in phone, against an in-process backend on a free port.</summary>
    public abstract class ClientTestBase : IDisposable
    {
        protected readonly string DataFolder = Directory.CreateTempSubdirectory("xf-client-").FullName;
        protected readonly BackendHost Backend = BackendServer.Start(0);
        protected static readonly HttpClient Http = new HttpClient();
        protected Phone Phone;
        protected VkHost Vk;

        protected string Screen => Phone.Screen;

        /// <summary>Starts the app as Android starts a new process of it: the statics a previous run's pages hooked into are empty again.</summary>
        protected void Start()
        {
            Settle();
            foreach (var field in typeof(App).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                         .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                field.SetValue(null, null);
            PopupNavigation.Instance.PopAllAsync().Wait();
            Environment.SetEnvironmentVariable("BACKEND_URL", Backend.Url + "/");
            Phone = Phone.Launch(typeof(Droid.MainActivity).Assembly, new PhoneSettings { DataFolder = DataFolder });
        }

        /// <summary>Lets the app's calls in flight come back before its phone goes.</summary>
        void Settle()
        {
            if (Phone == null) return;
            Thread.Sleep(300);
            Phone.Idle();
        }

        protected PromotionBackend.Account Account(string email, string password, string first = "Анна", string last = "Петрова", decimal coins = 120)
        {
            lock (Backend.Store)
            {
                var account = Backend.Store.NewAccount(first, last);
                account.Email = email;
                account.PasswordHash = Store.Hash(password);
                account.InApp = coins;
                return account;
            }
        }

        protected T Locked<T>(Func<Store, T> read)
        {
            lock (Backend.Store) return read(Backend.Store);
        }

        /// <summary>Starts the app and signs in to a new account, after setting up the server's data for it.</summary>
        protected PromotionBackend.Account SignedIn(decimal coins = 120, Action<Store, PromotionBackend.Account> before = null)
        {
            var account = Account("anna@mail.example", "Secret12", coins: coins);
            lock (Backend.Store) before?.Invoke(Backend.Store, account);
            Start();
            SignIn("anna@mail.example", "Secret12");
            WaitFor("ваш промокод");
            return account;
        }

        /// <summary>The account's order, created through the backend's API as from another phone of it.</summary>
        protected Offer Order(PromotionBackend.Account account, OfferType type, string link, int count = 1, decimal price = 5, int interval = 1,
            Gender gender = Gender.ALL, string comment = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"{Backend.Url}/api/userapi/CreateTask/")
            {
                Content = JsonContent.Create(new
                {
                    Type = type, Link = link, RequestedCount = count, PricePerExe = price, IntervalRules = interval, GenderTargeting = gender, Comment = comment, UserId = account.Id
                })
            };
            request.Headers.Add("Authorization", "Bearer " + Locked(s => s.IssueToken(account)));
            Assert.StartsWith("Заказ №", Http.Send(request).Content.ReadAsStringAsync().Result);
            return Locked(s => s.Offers.Last());
        }

        /// <summary>Points the backend and the client at the VK stand-in.</summary>
        protected void UseVk(VkHost vk)
        {
            Vk = vk;
            Backend.VkApiUrl = vk.Url;
            Environment.SetEnvironmentVariable("VK_API_URL", vk.Url);
        }

        /// <summary>POSTs the fields as a form; VK's JSON answer.</summary>
        protected static JToken PostForm(string url, params (string Name, object Value)[] fields) =>
            JToken.Parse(Http.PostAsync(url, new FormUrlEncodedContent(fields.ToDictionary(f => f.Name, f => f.Value.ToString()))).Result.Content.ReadAsStringAsync().Result);

        /// <summary>A test setup call on the VK stand-in (a user, group, post or photo); its response.</summary>
        protected JToken VkAdmin(string what, params (string, object)[] fields) => PostForm($"{Vk.Url}/admin/{what}", fields)["response"];

        /// <summary>Signs in on the VK page shown in the web view, as a VK user with the password "vkpass1".</summary>
        protected void SignInOnVkPage(long vkId)
        {
            WaitFor("Вход ВКонтакте");
            FormsScreen.Enter("id или короткое имя", vkId.ToString());
            FormsScreen.Enter("Пароль", "vkpass1");
            Tap("Войти");
        }

        /// <summary>Sets the email and password of an account without email from the menu, and confirms them.</summary>
        protected void SetEmail(string email, string password)
        {
            OpenMenu();
            Tap("Установить email и пароль");
            FormsScreen.Enter("mail@example.com", email);
            FormsScreen.Enter("Придумайте пароль", password);
            Tap("Установить");
            Assert.Equal("Необходимо подтверждение", WaitForDialog().Title);
            Tap("Всё верно!");
        }

        protected void Tap(string text) => Phone.Tap(text);

        protected void WaitFor(string text) => FormsScreen.WaitFor(text);

        protected Dialog WaitForDialog()
        {
            FormsScreen.WaitUntil(() => FormsScreen.Dialog != null);
            return FormsScreen.Dialog;
        }

        protected void SignIn(string email, string password)
        {
            Tap("Вход / регистрация c email");
            FormsScreen.Enter("mail@example.com", email);
            FormsScreen.Enter("Пароль", password);
            Tap("Войти");
        }

        protected void OpenMenu() => Tap("≡");

        public void Dispose()
        {
            Settle();
            Phone?.Dispose();
            Backend.Dispose();
            Environment.SetEnvironmentVariable("VK_API_URL", null);
            Directory.Delete(DataFolder, true);
        }
    }
}
