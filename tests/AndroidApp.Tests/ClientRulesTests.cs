/*
 * Tests client rules without a phone: order-form resets, VK sign-in and link checks against
 * FakeHttp servers, and property-change names. Each test gets a temporary HOME with a Documents
 * folder, so files the app saves land there. The VK API address comes from VK_API_URL and the
 * backend's from MainMdp.MainUri; tests set both, and Dispose clears the variable. MainMdp.VkUser
 * is static, so each VK test gives it a new VkApi before calling VkValidation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidApp.Pages;
using AndroidApp.Utils;
using Library;
using Newtonsoft.Json.Linq;
using VkNet;
using Xunit;
using Helpers.Tests;

namespace AndroidApp.Tests
{
    public class ClientRulesTests : IDisposable
    {
        readonly string _home = Directory.CreateTempSubdirectory("androidapp-tests-").FullName;
        /// <summary>
        /// Kept so that Dispose can restore HOME, since environment variables apply to the whole
        /// process.
        /// </summary>
        readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");

        public ClientRulesTests()
        {
            // The app keeps its files in the user's documents folder.
            Directory.CreateDirectory(Path.Combine(_home, "Documents"));
            // Set before any test reads the documents folder, so saved files go under the
            // temporary home.
            Environment.SetEnvironmentVariable("HOME", _home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            // Clears the VK address so later code does not reach a fake server that has already
            // been disposed.
            Environment.SetEnvironmentVariable("VK_API_URL", null);
            Directory.Delete(_home, true);
        }

        [Fact]
        public void ChangingTheOrderTypeClearsPriceAndCount()
        {
            var order = new OfferConstructor { OfferType = OfferType.Like, PricePerExe = 3, OfferCount = 10 };

            // Setting the same type keeps the price and count, while a different type resets both
            // to 0.
            order.OfferType = OfferType.Like;
            Assert.Equal(3, order.PricePerExe);
            Assert.Equal(10, order.OfferCount);

            order.OfferType = OfferType.Repost;
            Assert.Equal(0, order.PricePerExe);
            Assert.Equal(0, order.OfferCount);
        }

        [Fact]
        public async Task VkSignInTakesTokenUserAndExpiryFromTheRedirect()
        {
            using var vkServer = new FakeHttp();
            using var backend = new FakeHttp();
            // Set before the call so that the VK profile request goes to the fake.
            Environment.SetEnvironmentVariable("VK_API_URL", vkServer.Url);
            vkServer.Answers["/method/users.get"] = "{\"response\":[{\"id\":42,\"first_name\":\"Ivan\",\"last_name\":\"Petrov\",\"sex\":2}]}";
            backend.Answers["/api/account/SignInWithVk/"] =
                "{\"UserId\":\"u1\",\"FirstName\":\"Ivan\",\"JwtToken\":\"jwt-1\",\"VkId\":42,\"Sex\":2,\"BalanceDto\":{\"InApp\":5,\"Reserved\":0}}";
            MainMdp.MainUri = backend.Url;
            MainMdp.VkUser = new VkApi();

            // The redirect arrives URL-encoded, with the fields in the fragment.
            var redirect = Uri.EscapeDataString("https://oauth.example/blank.html#access_token=tok-9&expires_in=86400&user_id=42");
            // The redirect is decoded before its fragment is read: token tok-9, expires_in 86400,
            // user 42.
            var client = await VkValidation.SignInToRennoRioWithVk(redirect, new Client_Xamarin(), MainMdp.VkUser);

            Assert.True(MainMdp.VkUser.IsAuthorized);
            Assert.Equal("tok-9", MainMdp.VkUser.Token);
            Assert.Equal(42, MainMdp.VkUser.UserId);
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VkUserInfo")));
            // expires_in 86400 is saved as TokenExpireTime in the VkUserInfo file.
            Assert.Equal(86400, (int)saved["TokenExpireTime"]);
            // Confirms that the file went under the temporary home and not the real documents
            // folder.
            Assert.StartsWith(_home, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

            // The profile is fetched for the redirect's user id, and its first name and sex 2 go
            // into the backend sign-in body as Gender.MAN.
            Assert.Contains("user_ids=42", vkServer.Requests.Single().Query);
            var signIn = JObject.Parse(backend.Requests.Single().Body);
            Assert.Equal("tok-9", (string)signIn["VkAccessToken"]);
            Assert.Equal("Ivan", (string)signIn["FirstName"]);
            Assert.Equal((int)Gender.MAN, (int)signIn["Sex"]);
            // The JWT and the sex on the returned client come from the backend's reply.
            Assert.Equal("jwt-1", client.JwtToken);
            Assert.Equal(Gender.MAN, client.Sex);
        }

        [Fact]
        public void ChangesAreAnnouncedUnderTheNamesTheViewsBind()
        {
            var view = new ClientViewModel { Name = "Анна" };
            var order = new OfferConstructor();
            var changed = new List<string>();
            view.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            order.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Setting the last name recomputes Name as "first last" and announces it as Name.
            view.LastName = "Петрова";
            order.Gender = Gender.WOMAN;

            Assert.Equal("Анна Петрова", view.Name);
            Assert.Contains(nameof(ClientViewModel.Name), changed);
            Assert.Contains(nameof(OfferConstructor.Gender), changed);
        }

        [Fact]
        public async Task VkLinkRefusedByTheServerLeavesTheClientsVkAndNamesAsTheyWere()
        {
            using var vkServer = new FakeHttp();
            using var backend = new FakeHttp();
            Environment.SetEnvironmentVariable("VK_API_URL", vkServer.Url);
            vkServer.Answers["/method/users.get"] = "{\"response\":[{\"id\":42,\"first_name\":\"Ivan\",\"last_name\":\"Petrov\",\"sex\":2}]}";
            // The backend reports this VK account as used by another account, so linking has to be
            // refused.
            backend.Answers["/api/userapi/IsVkAccountAssociatedWithAnotherAppAccount/"] = "true";
            MainMdp.MainUri = backend.Url;
            MainMdp.VkUser = new VkApi();
            var client = new Client_Xamarin { Name = "Анна", LastName = "Петрова", Sex = Gender.WOMAN };

            // The server answers no SyncVkAccount, so the link is not confirmed.
            Assert.False(await VkValidation.CheckIfTheUserCanUseThisVkAccountAndAuthorize(
                "https://oauth.example/blank.html#access_token=tok-9&expires_in=0&user_id=42", client, MainMdp.VkUser));

            // The client keeps VkId 0 and its own names and sex; nothing from the VK profile is
            // copied to it.
            Assert.Equal((0L, "Анна", "Петрова", Gender.WOMAN), (client.VkId, client.Name, client.LastName, client.Sex));
        }

        [Fact]
        public async Task VkAccountOtherThanTheLinkedOneIsRefusedWithoutSaving()
        {
            var vk = new VkApi();
            var redirect = "https://oauth.example/blank.html#access_token=tok-9&expires_in=0&user_id=43";

            // The client is already linked to VK id 42, so a redirect for 43 is refused.
            Assert.False(await VkValidation.CheckIfTheUserCanUseThisVkAccountAndAuthorize(redirect, new Client_Xamarin { VkId = 42 }, vk));

            // The refusal leaves the VK client unauthorized and saves no login file.
            Assert.False(vk.IsAuthorized);
            Assert.False(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VkUserInfo")));
        }
    }
}
