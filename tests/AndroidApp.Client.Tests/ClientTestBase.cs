using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Emulator;
using PromotionBackend;
using Rg.Plugins.Popup.Services;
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
        protected Phone Phone;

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
            Directory.Delete(DataFolder, true);
        }
    }
}
