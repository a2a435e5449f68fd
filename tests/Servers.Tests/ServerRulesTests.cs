using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PromotionBackend;
using VkStandIn;
using Xunit;

namespace Servers.Tests
{
    /// <summary>Both servers in-process on free loopback ports, each with its own data folder.</summary>
    sealed class Servers : IDisposable
    {
        static readonly HttpClient Http = new();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "servers-tests-" + Guid.NewGuid().ToString("N"));
        public readonly VkHost Vk;
        public BackendHost Backend;

        public Servers()
        {
            Vk = VkServer.Start(0, Path.Combine(Folder, "vk"));
            Backend = BackendServer.Start(0, Path.Combine(Folder, "backend"), Vk.Url);
        }

        public async Task<(int status, string text)> Post(string path, object body = null, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"{Backend.Url}/api/{path}")
            { Content = new StringContent(JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json") };
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await Http.SendAsync(request);
            return ((int)response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        public async Task<JToken> Json(string path, object body, string token) => JToken.Parse((await Post(path, body, token)).text);

        public async Task<JToken> VkCall(string path, string query)
        {
            var answer = JObject.Parse(await (await Http.PostAsync($"{Vk.Url}/{path}?{query}", null)).Content.ReadAsStringAsync());
            return answer["response"] ?? throw new InvalidOperationException(answer.ToString());
        }

        public async Task<(long id, string token)> VkUser(string first, int sex = 2)
        {
            var u = await VkCall("admin/user", $"first_name={Uri.EscapeDataString(first)}&last_name=Test&sex={sex}");
            return ((long)u["id"], (string)u["access_token"]);
        }

        /// <summary>Signs in with VK and returns the account's token; the account gets coins from a purchase the test makes.</summary>
        public async Task<string> VkAccount((long id, string token) vk, int coins = 0)
        {
            var jwt = (string)(await Json("account/SignInWithVk/", new { VkId = vk.id, VkAccessToken = vk.token }, null))["JwtToken"];
            if (coins > 0) Assert.Equal(200, (await Post("userapi/TopUpPurchased/", new { PurchToken = Guid.NewGuid().ToString(), ProductId = $"coins{coins}" }, jwt)).status);
            return jwt;
        }

        public async Task<string> EmailAccount(string email, string referralCode = null)
        {
            Assert.Equal(200, (await Post("account/register/", new { Email = email, Password = "Secret1", Name = "Ivan", ReferralCode = referralCode })).status);
            return (string)(await Json("account/authorization/", new { Email = email, Password = "Secret1" }, null))["JwtToken"];
        }

        public async Task<decimal[]> Balance(string jwt)
        {
            var b = await Json("userapi/GetBalanceWithReserved/", new { }, jwt);
            return new[] { (decimal)b["InApp"], (decimal)b["Reserved"] };
        }

        public void Dispose()
        {
            Backend.Dispose();
            Vk.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    public class ServerRulesTests
    {
        [Fact]
        public async Task EmailSignIn_RefusesWrongPasswordUnknownEmailAndMissingFields()
        {
            using var s = new Servers();
            await s.EmailAccount("anna@mail.test");
            Assert.Equal((401, "Неверный email или пароль"), await s.Post("account/authorization/", new { Email = "anna@mail.test", Password = "Wrong1" }));
            Assert.Equal((401, "Неверный email или пароль"), await s.Post("account/authorization/", new { Email = "nobody@mail.test", Password = "Secret1" }));
            Assert.Equal(400, (await s.Post("account/authorization/", new { Email = "anna@mail.test" })).status);
            Assert.Equal(401, (await s.Post("userapi/GetBalanceWithReserved/", new { }, "not-a-token")).status);
        }

        [Fact]
        public async Task VkSignIn_AcceptsOnlyTheTokensOwner_AndNamesTheNewAccountFromVk()
        {
            using var s = new Servers();
            var anna = await s.VkUser("Анна", 1);
            var other = await s.VkUser("Олег");
            Assert.Equal(401, (await s.Post("account/SignInWithVk/", new { VkId = anna.id, VkAccessToken = other.token })).status);
            Assert.Equal(401, (await s.Post("account/SignInWithVk/", new { VkId = anna.id, VkAccessToken = "forged" })).status);
            var first = await s.Json("account/SignInWithVk/", new { VkId = anna.id, VkAccessToken = anna.token }, null);
            Assert.Equal("Анна", (string)first["FirstName"]);
            Assert.Equal(1, (int)first["Sex"]);
            var again = await s.Json("account/SignInWithVk/", new { VkId = anna.id, VkAccessToken = anna.token }, null);
            Assert.Equal((string)first["UserId"], (string)again["UserId"]);
        }

        [Fact]
        public async Task Order_MovesBudgetToReserve_RefusesWhatTheBalanceCannotPay_AndCancelReturnsIt()
        {
            using var s = new Servers();
            var vk = await s.VkUser("Creator");
            var jwt = await s.VkAccount(vk, 100);
            var order = new { Type = 1, Link = $"https://vk.com/wall{vk.id}_5", RequestedCount = 10, PricePerExe = 3, IntervalRules = 3 };
            Assert.Equal((200, "Заказ №1 запущен! В резерв переведено 30 монет."), await s.Post("userapi/CreateTask/", order, jwt));
            Assert.Equal(new[] { 70m, 30m }, await s.Balance(jwt));

            var tooBig = await s.Post("userapi/CreateTask/", new { Type = 1, order.Link, RequestedCount = 100, PricePerExe = 3, IntervalRules = 3 }, jwt);
            Assert.StartsWith("Недостаточно монет", tooBig.text);
            Assert.Equal(new[] { 70m, 30m }, await s.Balance(jwt));

            Assert.Equal(200, (await s.Post("userapi/CancelOffer/", new { OfferId = 1 }, jwt)).status);
            Assert.Equal(new[] { 100m, 0m }, await s.Balance(jwt));
            Assert.Equal("Отменено", (string)(await s.Json("userapi/GetOffers/", new { CountOfItemsToLoad = 0 }, jwt))[0]["OfferStatus"]);
            Assert.Equal(409, (await s.Post("userapi/CancelOffer/", new { OfferId = 1 }, jwt)).status);
        }

        [Fact]
        public async Task Completion_IsCheckedOnVk_AndCreditsExecutorAndParentShareOnce()
        {
            using var s = new Servers();
            var creatorVk = await s.VkUser("Creator");
            var creator = await s.VkAccount(creatorVk, 100);
            var post = (long)(await s.VkCall("admin/post", $"owner_id={creatorVk.id}&text=hello"))["id"];
            await s.Post("userapi/CreateTask/", new { Type = 1, Link = $"https://vk.com/wall{creatorVk.id}_{post}", RequestedCount = 2, PricePerExe = 4, IntervalRules = 1 }, creator);

            var parent = await s.EmailAccount("parent@mail.test");
            var parentCode = (string)(await s.Json("account/authorization/", new { Email = "parent@mail.test", Password = "Secret1" }, null))["UniqueId"];
            var executor = await s.EmailAccount("exec@mail.test", parentCode);
            var executorVk = await s.VkUser("Exec");
            Assert.Equal(200, (await s.Post("userapi/SyncVkAccount/", new { VkId = executorVk.id, FirstName = "Exec" }, executor)).status);
            var claim = new { OfferId = 1, VkId = executorVk.id, VkAccessToken = executorVk.token };

            var notDone = await s.Json("userapi/AcceptCompletion/", claim, executor);
            Assert.Equal(0, (int)notDone["Result"]);
            Assert.Equal(new[] { 25m, 0m }, await s.Balance(executor));

            await s.VkCall("site/like", $"access_token={executorVk.token}&type=post&owner_id={creatorVk.id}&item_id={post}");
            var foreignToken = await s.Json("userapi/AcceptCompletion/", new { OfferId = 1, VkAccessToken = creatorVk.token }, executor);
            Assert.Equal(0, (int)foreignToken["Result"]);
            Assert.Equal(1, (int)(await s.Json("userapi/AcceptCompletion/", claim, executor))["Result"]);
            Assert.Equal(0, (int)(await s.Json("userapi/AcceptCompletion/", claim, executor))["Result"]);

            Assert.Equal(new[] { 29m, 0m }, await s.Balance(executor));
            Assert.Equal(new[] { 0.4m, 0m }, await s.Balance(parent));
            Assert.Equal(new[] { 92m, 4m }, await s.Balance(creator));
            Assert.Single(await s.Json("userapi/GetOfferReport/", new { OfferId = 1 }, creator));
        }

        [Fact]
        public async Task Order_ClosesAtItsRequestedCount()
        {
            using var s = new Servers();
            var creatorVk = await s.VkUser("Creator");
            var creator = await s.VkAccount(creatorVk, 100);
            await s.Post("userapi/CreateTask/", new { Type = 2, Link = $"{s.Vk.Url}/id{creatorVk.id}", RequestedCount = 1, PricePerExe = 5, IntervalRules = 1 }, creator);
            var first = await s.VkUser("First");
            var second = await s.VkUser("Second");
            foreach (var vk in new[] { first, second })
                await s.VkCall("site/friend", $"access_token={vk.token}&user_id={creatorVk.id}");

            Assert.Equal(1, (int)(await s.Json("userapi/AcceptCompletion/", new { OfferId = 1, VkAccessToken = first.token }, await s.VkAccount(first)))["Result"]);
            var late = await s.VkAccount(second);
            Assert.Empty(await s.Json("userapi/GetAvailableTasks/", new { FilterOffer = 0 }, late));
            Assert.Equal(0, (int)(await s.Json("userapi/AcceptCompletion/", new { OfferId = 1, VkAccessToken = second.token }, late))["Result"]);

            var offer = (await s.Json("userapi/GetOffers/", new { CountOfItemsToLoad = 0 }, creator))[0];
            Assert.Equal(("Выполнено", 1), ((string)offer["OfferStatus"], (int)offer["CountOfCompleted"]));
            Assert.Equal(new[] { 95m, 0m }, await s.Balance(creator));
            Assert.True((bool)await s.Json("userapi/IsThereAnyUnreadNotification/", new { }, creator));
        }

        [Fact]
        public async Task EachOtherActionType_IsCheckedOnVkTheWayModerationChecksIt()
        {
            using var s = new Servers();
            var creatorVk = await s.VkUser("Creator");
            var creator = await s.VkAccount(creatorVk, 100);
            var group = (long)(await s.VkCall("admin/group", "name=Club"))["id"];
            var post = (long)(await s.VkCall("admin/post", $"owner_id=-{group}&text=news"))["id"];
            var photo = (long)(await s.VkCall("admin/photo", $"owner_id={creatorVk.id}"))["id"];
            var executorVk = await s.VkUser("Exec");
            var executor = await s.VkAccount(executorVk);
            var cases = new (int type, string link, string action)[]
            {
                (3, $"https://vk.com/club{group}", $"site/join?group_id={group}"),
                (4, $"https://vk.com/wall-{group}_{post}", $"site/comment?type=post&owner_id=-{group}&item_id={post}&message=great"),
                (5, $"https://vk.com/photo{creatorVk.id}_{photo}", $"site/repost?object=photo{creatorVk.id}_{photo}"),
            };
            for (int i = 0; i < cases.Length; i++)
            {
                var (type, link, action) = cases[i];
                Assert.Equal(200, (await s.Post("userapi/CreateTask/", new { Type = type, Link = link, RequestedCount = 1, PricePerExe = 5, IntervalRules = 1 }, creator)).status);
                var claim = new { OfferId = i + 1, VkAccessToken = executorVk.token };
                Assert.Equal(0, (int)(await s.Json("userapi/AcceptCompletion/", claim, executor))["Result"]);
                await s.VkCall(action.Split('?')[0], action.Split('?')[1] + $"&access_token={executorVk.token}");
                Assert.Equal(1, (int)(await s.Json("userapi/AcceptCompletion/", claim, executor))["Result"]);
            }
        }

        [Fact]
        public async Task DailyBonus_IsGivenOnceADay()
        {
            using var s = new Servers();
            var jwt = await s.EmailAccount("daily@mail.test");
            Assert.True((bool)await s.Json("userapi/IsDailyBonusAvailable/", new { }, jwt));
            Assert.Equal(200, (await s.Post("userapi/GetDailyBonus/", new { }, jwt)).status);
            Assert.False((bool)await s.Json("userapi/IsDailyBonusAvailable/", new { }, jwt));
            Assert.Equal(409, (await s.Post("userapi/GetDailyBonus/", new { }, jwt)).status);
            Assert.Equal(new[] { 5m, 0m }, await s.Balance(jwt));
            var deposits = await s.Json("userapi/GetDepositsByDate/", new { DateCreated = DateTimeOffset.UtcNow }, jwt);
            Assert.Equal(3, (int)Assert.Single(deposits)["DepositReason"]);
        }

        [Fact]
        public async Task Purchase_IsCreditedOncePerToken()
        {
            using var s = new Servers();
            var buyer = await s.EmailAccount("buyer@mail.test");
            var purchase = new { PurchToken = "token-1", ProductId = "coins300", UserId = "ignored" };
            Assert.Equal(200, (await s.Post("userapi/TopUpPurchased/", purchase, buyer)).status);
            Assert.Equal(200, (await s.Post("userapi/TopUpPurchased/", purchase, buyer)).status);
            Assert.Equal(new[] { 300m, 0m }, await s.Balance(buyer));
            Assert.Equal(409, (await s.Post("userapi/TopUpPurchased/", purchase, await s.EmailAccount("other@mail.test"))).status);
            Assert.Equal(400, (await s.Post("userapi/TopUpPurchased/", new { PurchToken = "token-2", ProductId = "coins999" }, buyer)).status);
        }

        [Fact]
        public async Task Chat_Answers204WhenNothingIsNewer()
        {
            using var s = new Servers();
            Assert.Equal(204, (await s.Post("chat/GetMessage/", new { Id = 0 })).status);
            Assert.Equal(401, (await s.Post("chat/PostMessage/", new { Message = "hi" })).status);
            Assert.Equal(200, (await s.Post("chat/PostMessage/", new { Message = "hi" }, await s.EmailAccount("chat@mail.test"))).status);
            var message = Assert.Single(await s.Json("chat/GetMessage/", new { Id = 0 }, null));
            Assert.Equal(("Ivan", "hi"), ((string)message["SenderName"], (string)message["Message"]));
            Assert.Equal(204, (await s.Post("chat/GetMessage/", new { Id = (int)message["Id"] })).status);
        }

        [Fact]
        public async Task State_IsKeptInTheDataFolderAcrossRestarts()
        {
            using var s = new Servers();
            var jwt = await s.EmailAccount("keep@mail.test");
            await s.Post("userapi/GetDailyBonus/", new { }, jwt);
            s.Backend.Dispose();
            s.Backend = BackendServer.Start(0, Path.Combine(s.Folder, "backend"), s.Vk.Url);
            Assert.Equal(new[] { 5m, 0m }, await s.Balance(jwt));
        }
    }
}
