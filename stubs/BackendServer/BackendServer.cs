// Stands in for the promotion service the client calls at {base}/api/{account|userapi|chat|support}/{Verb}.
using System.Text;
using System.Text.RegularExpressions;
using DataTransferObjectsLib;
using Library;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PromotionBackend
{
    public sealed class BackendHost : IDisposable
    {
        readonly WebApplication app;
        public string Url => app.Urls.First();
        public Store Store { get; }
        /// <summary>Base address of the VK stand-in (without /method); read for every call that checks VK.</summary>
        public string VkApiUrl { get; set; }
        internal BackendHost(WebApplication app, Store store, string vkApiUrl) { this.app = app; Store = store; VkApiUrl = vkApiUrl; }
        /// <summary>Purchase tokens the store has confirmed, with their products. Nothing here can ask the store, so only a test's own call marks one.</summary>
        readonly Dictionary<string, string> confirmedPurchases = new();
        public void ConfirmPurchase(string token, string productId) { lock (Store) confirmedPurchases[token] = productId; }
        internal bool IsConfirmed(string token, string productId) => confirmedPurchases.TryGetValue(token, out var p) && p == productId;
        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();
        public void Dispose() { app.StopAsync().GetAwaiter().GetResult(); ((IDisposable)app).Dispose(); }
    }

    /// <summary>One request: its JSON body (read case-insensitively), the signed-in account, the store.</summary>
    public sealed class Call
    {
        public HttpContext Http;
        public JObject Body;
        public Account User;
        public Store S;
        public BackendHost Host;

        public string Str(params string[] names)
        {
            foreach (var n in names)
            {
                var v = Body.GetValue(n, StringComparison.OrdinalIgnoreCase)?.ToString() ?? Http.Request.Query[n].FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(v)) return v.Trim();
            }
            return null;
        }
        public long Long(string name) => long.TryParse(Str(name), out var v) ? v : 0;
        public int Int(params string[] names) => int.TryParse(Str(names), out var v) ? v : 0;
        public decimal Dec(string name) => Body.GetValue(name, StringComparison.OrdinalIgnoreCase)?.ToObject<decimal?>() ?? 0;
        public T As<T>() => Body.ToObject<T>();
        public VkClient Vk => new(Host.VkApiUrl);
    }

    public static class BackendServer
    {
        static readonly Dictionary<string, (bool auth, Func<Call, Task<IResult>> run)> routes = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Starts the service on 127.0.0.1:port (0 picks a free port); state is saved to dataFolder/backend.json when a folder is given.
        /// VK is asked at vkApiUrl, else at env VK_API_URL.</summary>
        public static BackendHost Start(int port, string dataFolder = null, string vkApiUrl = null)
        {
            var store = Store.Load(dataFolder);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            vkApiUrl = (vkApiUrl ?? Environment.GetEnvironmentVariable("VK_API_URL"))?.TrimEnd('/');
            if (vkApiUrl != null && vkApiUrl.EndsWith("/method")) vkApiUrl = vkApiUrl[..^"/method".Length];
            var host = new BackendHost(app, store, vkApiUrl);
            app.MapMethods("/api/{area}/{verb}", new[] { "GET", "POST" }, (HttpContext c, string area, string verb) => Dispatch(c, host, $"{area}/{verb}"));
            app.Start();
            return host;
        }

        static async Task<IResult> Dispatch(HttpContext c, BackendHost host, string route)
        {
            if (!routes.TryGetValue(route, out var r)) return Text("Метод не найден", 404);
            var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
            JObject json;
            try
            {
                using var reader = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.DateTimeOffset };
                json = string.IsNullOrWhiteSpace(body) ? new JObject() : JToken.ReadFrom(reader) as JObject ?? new JObject();
            }
            catch (JsonException) { return Text("Неверный формат запроса", 400); }
            var call = new Call { Http = c, Body = json, S = host.Store, Host = host };
            var auth = c.Request.Headers.Authorization.ToString();
            if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                lock (host.Store) call.User = host.Store.Account(host.Store.Tokens.GetValueOrDefault(auth[7..].Trim()));
            if (r.auth && call.User == null) return Text("Требуется авторизация", 401);
            try { return await r.run(call); }
            catch (VkException e) { return Text("VK отказал в запросе: " + e.Message, 502); }
            catch (HttpRequestException) { return Text("Сервис VK недоступен, попробуйте позже", 502); }
            catch (Exception e) when (e is JsonException or FormatException or OverflowException or ArgumentException) { return Text("Неверный формат запроса", 400); }
        }

        static IResult Text(string text, int status = 200) => Results.Content(text, "text/plain", Encoding.UTF8, status);
        static IResult Json(object o, int status = 200) => Results.Content(JsonConvert.SerializeObject(o, new Amounts()), "application/json", Encoding.UTF8, status);

        /// <summary>Amounts as the service writes them: 4 coins as 4, not 4.0.</summary>
        sealed class Amounts : JsonConverter
        {
            public override bool CanConvert(Type t) => t == typeof(decimal) || t == typeof(decimal?);
            public override bool CanRead => false;
            public override object ReadJson(JsonReader r, Type t, object v, JsonSerializer s) => throw new NotSupportedException();
            public override void WriteJson(JsonWriter w, object v, JsonSerializer s) => w.WriteRawValue(((decimal)v).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>Registers a handler that runs under the store lock and saves the store after it.</summary>
        static void On(string route, bool auth, Func<Call, IResult> run) => routes[route] = (auth, c =>
        {
            lock (c.S)
            {
                var result = run(c);
                c.S.Save();
                return Task.FromResult(result);
            }
        });

        static T Locked<T>(Call c, Func<T> f)
        {
            lock (c.S)
            {
                var result = f();
                c.S.Save();
                return result;
            }
        }

        static AspNetUserDto UserDto(Account a, string token) => new()
        {
            UserId = a.Id, Email = a.Email, FirstName = a.FirstName, LastName = a.LastName, JwtToken = token, UniqueId = a.UniqueId, VkId = a.VkId,
            Sex = a.Sex, DateCreated = a.DateCreated, InAppCurrencyBalance = a.InApp, ReservedInAppBalance = a.Reserved,
            BalanceDto = new BalanceDto { InApp = a.InApp, Reserved = a.Reserved }
        };

        /// <summary>The password rule the registration help text states: Latin only, at least one digit and one capital letter.</summary>
        static string CheckCredentials(string email, string password)
        {
            if (string.IsNullOrWhiteSpace(email) || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+$")) return "Укажите корректный email";
            if (string.IsNullOrEmpty(password) || !password.All(ch => ch > ' ' && ch < 127) || !password.Any(char.IsDigit) || !password.Any(char.IsUpper))
                return "Пароль должен содержать как минимум 1 цифру и 1 заглавную букву и состоять только из латинских букв, цифр и знаков";
            return null;
        }

        static readonly Dictionary<OfferType, decimal> MinPrice = new()
        { [OfferType.Like] = 2, [OfferType.Friend] = 5, [OfferType.Group] = 5, [OfferType.Comment] = 4, [OfferType.Repost] = 4 };

        static OfferDto OfferDto(Store s, Offer o) => new()
        {
            Id = o.Id, Type = o.Type, Currency = PaymentCurrency.Coins, Link = o.Link, RequestedCount = o.RequestedCount, PricePerExe = o.PricePerExe,
            Budget = o.RequestedCount * o.PricePerExe, DateCreated = o.DateCreated, DateCompleted = o.DateCompleted, Comment = o.Comment, UserId = o.CreatorId,
            OfferStatus = o.Status, TargetObjId = o.TargetObjId, CountOfCompleted = o.CountOfCompleted, Reward = o.Reward, IntervalRules = o.IntervalRules,
            GenderTargeting = o.GenderTargeting, CreatorsName = s.Account(o.CreatorId)?.FirstName
        };

        static CompletionResultDto Refused(string message) => new() { Result = CompletionResult.NotCompleted, ShowWarning = true, Message = message };

        /// <summary>Why the account may not claim this offer now, or null.</summary>
        static string CannotClaim(Store s, Account a, Offer o) =>
            o == null ? "Заказ не найден"
            : o.Status != Store.Active ? "Заказ уже завершён"
            : o.CreatorId == a.Id ? "Нельзя выполнять собственный заказ"
            : s.Completions.Any(x => x.OfferId == o.Id && x.ExecutorId == a.Id) ? "Вы уже выполнили это задание"
            : a.VkId == 0 ? "Привяжите VK, чтобы выполнять задания" : null;

        /// <summary>Ends an order and returns the reserve of the executions not done to the creator's balance.</summary>
        static void Close(Store s, Offer o, string status)
        {
            var creator = s.Account(o.CreatorId);
            var rest = (o.RequestedCount - o.CountOfCompleted) * o.PricePerExe;
            creator.Reserved -= rest;
            if (rest > 0) s.Credit(creator, rest, DepositReason.OrderRefund);
            o.Status = status;
            o.DateCompleted = DateTimeOffset.UtcNow;
        }

        static BackendServer()
        {
            // ---- account
            On("account/register", false, c =>
            {
                var d = c.As<RegisterDto>();
                if (string.IsNullOrWhiteSpace(d.Name)) return Text("Укажите имя", 400);
                if (CheckCredentials(d.Email, d.Password) is string bad) return Text(bad, 400);
                if (c.S.ByEmail(d.Email) != null) return Text("Пользователь с таким email уже зарегистрирован", 409);
                Account parent = null;
                if (!string.IsNullOrWhiteSpace(d.ReferralCode) && (parent = c.S.ByCode(d.ReferralCode)) == null) return Text("Промокод не найден", 404);
                var a = c.S.NewAccount(d.Name.Trim(), "");
                a.Email = d.Email.Trim();
                a.PasswordHash = Store.Hash(d.Password);
                if (parent == null) return Text("Регистрация прошла успешно! Теперь вы можете войти с вашим email и паролем.");
                a.ParentId = parent.Id;
                c.S.Credit(a, Store.PromoCodeCoins, DepositReason.PromoCode);
                return Text($"Регистрация прошла успешно! Промокод принят, начислено {Store.PromoCodeCoins} монет. Теперь вы можете войти с вашим email и паролем.");
            });
            On("account/authorization", false, c =>
            {
                var d = c.As<RegisterDto>();
                if (string.IsNullOrWhiteSpace(d.Email) || string.IsNullOrEmpty(d.Password)) return Text("Укажите email и пароль", 400);
                var a = c.S.ByEmail(d.Email);
                if (a == null || !Store.Verify(d.Password, a.PasswordHash)) return Text("Неверный email или пароль", 401);
                return Json(UserDto(a, c.S.IssueToken(a)));
            });
            routes["account/SignInWithVk"] = (false, async c =>
            {
                long vkId = c.Long("VkId");
                var token = c.Str("VkAccessToken");
                if (vkId == 0 || token == null) return Text("Не передан аккаунт VK", 400);
                JToken owner;
                try { owner = await c.Vk.TokenOwner(token); }
                catch (VkException e) { return Text("Не удалось подтвердить вход через VK: " + e.Message, 401); }
                if ((long?)owner?["id"] != vkId) return Text("Токен VK принадлежит другому пользователю", 401);
                return Locked(c, () =>
                {
                    var a = c.S.Accounts.FirstOrDefault(x => x.VkId == vkId);
                    if (a == null)
                    {
                        a = c.S.NewAccount((string)owner["first_name"], (string)owner["last_name"]);
                        a.VkId = vkId;
                        a.Sex = (Gender)((int?)owner["sex"] ?? 0);
                    }
                    return Json(UserDto(a, c.S.IssueToken(a)));
                });
            });
            On("account/SignInWithApple", false, c => Text("Вход через Apple на этом сервере недоступен", 501));
            On("account/AddEmailAndPass", false, c =>
            {
                var a = c.User ?? c.S.Account(c.Str("UserId"));
                if (a == null) return Text("Пользователь не найден", 404);
                if (c.User == null && a.VkId != c.Long("VkId")) return Text("Нет доступа к аккаунту", 403);
                if (!string.IsNullOrEmpty(a.Email)) return Text("Email уже установлен", 409);
                if (CheckCredentials(c.Str("Email"), c.Str("Password")) is string bad) return Text(bad, 400);
                if (c.S.ByEmail(c.Str("Email")) != null) return Text("Пользователь с таким email уже зарегистрирован", 409);
                a.Email = c.Str("Email");
                a.PasswordHash = Store.Hash(c.Str("Password"));
                return Text("Email и пароль установлены. Теперь вы можете входить по email.");
            });
            On("account/GetAuthVkSource", false, c =>
            {
                var vk = c.Host.VkApiUrl;
                if (vk == null) return Text("", 502);
                return Text($"{vk}/authorize?client_id=1&display=mobile&redirect_uri={Uri.EscapeDataString(vk + "/blank.html")}&scope=friends,wall,groups,photos,offline&response_type=token&v=5.131");
            });
            On("account/ResetPassword", false, c =>
            {
                var a = c.S.ByEmail(c.Str("Email"));
                if (a == null) return Text("Пользователь с таким email не найден", 404);
                var password = "P" + Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(4)) + "7";
                a.PasswordHash = Store.Hash(password);
                // The reply says the new password was sent, but here the mail is only appended to
                // Store.Mails and nothing is delivered.
                c.S.Mails.Add(new Mail { To = a.Email, Text = $"Ваш новый пароль: {password}", DateCreated = DateTimeOffset.UtcNow });
                return Text($"Новый пароль отправлен на {a.Email}");
            });
            On("account/ChangePassword", false, c =>
            {
                var d = c.As<ChangePasswordDto>();
                var a = c.User ?? c.S.ByEmail(d.Email);
                if (a == null || !Store.Verify(d.OldPassword, a.PasswordHash)) return Text("Неверный текущий пароль", 401);
                if (CheckCredentials(a.Email, d.NewPassword) is string bad) return Text(bad, 400);
                a.PasswordHash = Store.Hash(d.NewPassword);
                return Text("Пароль изменён");
            });
            On("account/PrivacyPolicy", false, c => Results.Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Политика конфиденциальности</title></head><body>" +
                "<h3>Политика конфиденциальности</h3><p>Сервис хранит email, имя, идентификатор VK, баланс и историю заказов и заданий только для работы приложения и не передаёт их третьим лицам.</p></body></html>",
                "text/html", Encoding.UTF8));

            // ---- userapi: account and balance
            On("userapi/TouchMe", true, c => Text(c.User.VkId.ToString()));
            On("userapi/GetBalanceWithReserved", true, c => Json(new BalanceDto { InApp = c.User.InApp, Reserved = c.User.Reserved }));
            On("userapi/IsDailyBonusAvailable", true, c => Json(c.S.DailyBonusAvailable(c.User)));
            On("userapi/GetDailyBonus", true, c =>
            {
                if (!c.S.DailyBonusAvailable(c.User)) return Text("Ежедневный бонус уже получен сегодня", 409);
                c.User.LastDailyBonus = DateTimeOffset.UtcNow;
                c.S.Credit(c.User, Store.DailyBonusCoins, DepositReason.DailyBonus);
                return Text($"Получен ежедневный бонус: {Store.DailyBonusCoins} монет");
            });
            On("userapi/GetDepositsByDate", true, c =>
            {
                var day = c.Body.GetValue("DateCreated", StringComparison.OrdinalIgnoreCase)?.ToObject<DateTimeOffset?>() ?? DateTimeOffset.UtcNow;
                return Json(c.S.Deposits.Where(d => d.UserId == c.User.Id && d.DateCreated.ToOffset(day.Offset).Date == day.Date).OrderByDescending(d => d.DateCreated)
                    .Select(d => new DepositDto { Amount = d.Amount, DateCreated = d.DateCreated, DepositReason = d.Reason, CurrencyType = PaymentCurrency.Coins, ByReferalId = d.ByReferalId }));
            });
            On("userapi/SetCustomUniqueId", true, c =>
            {
                var code = c.Str("UniqueId", "CustomId", "PromoCode");
                if (code == null || code.Length < 5 || code.Length > 8 || !code.All(char.IsLetterOrDigit)) return Text("Промокод должен состоять из 5–8 букв или цифр", 400);
                if (c.S.ByCode(code) is Account other && other != c.User) return Text("Такой промокод уже занят", 409);
                c.User.UniqueId = code;
                return Text("Промокод изменён");
            });
            On("userapi/CanAskForPromoCode", true, c => Json(c.User.ParentId == null));
            On("userapi/SetParent", true, c =>
            {
                if (c.User.ParentId != null) return Text("Промокод уже был введён ранее", 409);
                var code = c.Str("UniqueId", "PromoCode", "ReferralCode");
                if (code == null) return Text("Введите промокод", 400);
                var parent = c.S.ByCode(code);
                if (parent == null) return Text("Промокод не найден", 404);
                if (parent == c.User) return Text("Нельзя ввести собственный промокод", 400);
                if (parent.ParentId == c.User.Id) return Text("Нельзя ввести промокод своего реферала", 400);
                c.User.ParentId = parent.Id;
                c.S.Credit(c.User, Store.PromoCodeCoins, DepositReason.PromoCode);
                return Text($"Промокод принят! Начислено {Store.PromoCodeCoins} монет.");
            });
            On("userapi/GetReferals", true, c =>
            {
                var children = c.S.Accounts.Where(a => a.ParentId == c.User.Id).OrderByDescending(a => a.DateCreated).ToList();
                decimal Earned(string child) => c.S.Deposits.Where(d => d.UserId == c.User.Id && d.Reason == DepositReason.ReferalReward && d.ByReferalId == child).Sum(d => d.Amount);
                var count = c.Int("CountOfItemsToLoad");
                return Json(new ReferalDtoV2
                {
                    TotalReferals = children.Count,
                    TotalCoinsByReferals = children.Sum(a => Earned(a.Id)),
                    ReferalDtos = (count > 0 ? children.Take(count) : children)
                        .Select(a => new ReferalDto { Name = $"{a.FirstName} {a.LastName}".Trim(), TotalInAppCurrency = Earned(a.Id), DateRegistered = a.DateCreated }).ToList()
                });
            });

            // ---- userapi: VK link
            On("userapi/IsVkAccountAssociatedWithAnotherAppAccount", true, c =>
            {
                var vkId = c.Long("VkId");
                if (c.User.VkId != 0 && c.User.VkId != vkId) return Text("К аккаунту уже привязан другой VK", 409);
                if (c.S.Accounts.Any(a => a.VkId == vkId && a != c.User)) return Text("Этот VK уже привязан к другому аккаунту", 409);
                return Text("VK можно привязать");
            });
            On("userapi/SyncVkAccount", true, c =>
            {
                var vkId = c.Long("VkId");
                if (vkId <= 0) return Text("Не указан VK", 400);
                if (c.User.VkId != 0 && c.User.VkId != vkId) return Text("К аккаунту уже привязан другой VK", 409);
                if (c.S.Accounts.Any(a => a.VkId == vkId && a != c.User)) return Text("Этот VK уже привязан к другому аккаунту", 409);
                c.User.VkId = vkId;
                c.User.FirstName = c.Str("FirstName") ?? c.User.FirstName;
                c.User.LastName = c.Str("LastName") ?? c.User.LastName;
                c.User.Sex = (Gender)c.Int("Sex");
                return Text("VK привязан");
            });
            On("userapi/ForgetVk", true, c =>
            {
                if (string.IsNullOrEmpty(c.User.Email)) return Text("Нельзя отвязать VK: к аккаунту не привязан email", 400);
                if (c.User.VkId == 0) return Text("VK не привязан", 400);
                c.User.VkId = 0;
                return Text("VK отвязан");
            });

            // ---- userapi: notifications, ads, products
            On("userapi/GetLaunchNotification", true, c =>
            {
                var n = c.S.Notifications.Where(x => x.UserId == c.User.Id && x.Launch && !x.Read).OrderBy(x => x.Id).FirstOrDefault();
                if (n == null) return Text("");
                n.Read = true;
                return Text(n.Text);
            });
            On("userapi/IsThereAnyUnreadNotification", true, c => Json(c.S.Notifications.Any(x => x.UserId == c.User.Id && !x.Launch && !x.Read)));
            On("userapi/GetNotifications", true, c =>
            {
                var list = c.S.Notifications.Where(x => x.UserId == c.User.Id && !x.Launch).OrderByDescending(x => x.Id).ToList();
                var answer = JsonConvert.SerializeObject(list.Select(x => new NotificationDto { Id = x.Id, Title = x.Title, Detail = x.Detail, Text = x.Text, DateCreated = x.DateCreated }));
                list.ForEach(x => x.Read = true);
                return Results.Content(answer, "application/json", Encoding.UTF8);
            });
            On("userapi/IsRewardedAdAvailable", true, c => Json(c.S.AdViewsToday(c.User) < Store.AdViewsPerDay));
            // The ad network's server-side reward callback (user_id and transaction_id as it passes them).
            On("userapi/AdMobReward", false, c =>
            {
                var a = c.S.Account(c.Str("user_id"));
                var transaction = c.Str("transaction_id");
                if (a == null || transaction == null) return Text("Неверный запрос", 400);
                if (c.S.AdRewards.ContainsKey(a.Id + ":" + transaction)) return Text("Награда уже начислена");
                if (c.S.AdViewsToday(a) >= Store.AdViewsPerDay) return Text("Лимит просмотров на сегодня исчерпан", 409);
                c.S.AdRewards[a.Id + ":" + transaction] = DateTimeOffset.UtcNow;
                c.S.Credit(a, Store.AdRewardCoins, DepositReason.RewardedVideo);
                return Text($"Начислено {Store.AdRewardCoins} монет");
            });
            On("userapi/GetListOfProducts", true, c => Json(c.S.Products));
            On("userapi/TopUpPurchased", true, c =>
            {
                var p = c.As<PurchaseDto>();
                if (string.IsNullOrWhiteSpace(p.PurchToken) || p.IsCanceled) return Text("Покупка не подтверждена", 400);
                if (!c.S.Products.Contains(p.ProductId)) return Text("Неизвестный товар", 400);
                if (c.S.Purchases.FirstOrDefault(x => x.Token == p.PurchToken) is Purchase done)
                    return done.UserId == c.User.Id ? Text("Покупка уже зачислена") : Text("Покупка принадлежит другому аккаунту", 409);
                if (!c.Host.IsConfirmed(p.PurchToken, p.ProductId)) return Text("Магазин не подтвердил покупку", 402);
                var coins = int.Parse(p.ProductId[5..]);
                c.S.Purchases.Add(new Purchase { Token = p.PurchToken, ProductId = p.ProductId, UserId = c.User.Id, Coins = coins, Date = DateTimeOffset.UtcNow });
                c.S.Credit(c.User, coins, DepositReason.Purchase);
                return Text($"Зачислено {coins} монет");
            });

            // ---- userapi: orders
            On("userapi/GetCreatingTaskHelp", false, c => Text(
                "Выберите тип заказа, укажите ссылку на запись, фото, страницу или группу ВКонтакте, количество выполнений и цену за одно выполнение. " +
                "Минимальная цена: лайк — 2 монеты, репост и комментарий — 4, друзья и участники группы — 5. " +
                "Бюджет (количество × цена) переходит в резерв и списывается по мере выполнения; при отмене остаток возвращается на баланс."));
            routes["userapi/CreateTask"] = (true, async c =>
            {
                var type = (OfferType)c.Int("Type");
                int count = c.Int("RequestedCount"), interval = c.Int("IntervalRules");
                var price = c.Dec("PricePerExe");
                var link = c.Str("Link");
                if (!MinPrice.ContainsKey(type)) return Text("Укажите тип заказа");
                if (link == null) return Text("Укажите ссылку");
                if (count < 1) return Text("Укажите количество выполнений");
                if (price < MinPrice[type]) return Text($"Минимальная цена для этого типа заказа — {MinPrice[type]} монет");
                if (interval < 1) return Text("Укажите интервал выполнения");
                var target = await c.Vk.Target(type, link);
                if (target == null) return Text("Не удалось распознать ссылку. Укажите ссылку ВКонтакте на " +
                    (type == OfferType.Friend ? "страницу пользователя" : type == OfferType.Group ? "группу" : "запись или фото"));
                return Locked(c, () =>
                {
                    var budget = count * price;
                    if (c.User.InApp < budget) return Text($"Недостаточно монет: заказ стоит {budget:0.##}, на балансе {c.User.InApp:0.##}. Пополните баланс или уменьшите заказ.");
                    var o = new Offer
                    {
                        Id = c.S.Offers.Count + 1, CreatorId = c.User.Id, Type = type, Link = link, TargetObjId = target, RequestedCount = count, PricePerExe = price,
                        Reward = price, IntervalRules = interval, GenderTargeting = (Gender)c.Int("GenderTargeting"), Comment = c.Str("Comment"),
                        DateCreated = DateTimeOffset.UtcNow, Status = Store.Active
                    };
                    c.S.Offers.Add(o);
                    c.User.InApp -= budget;
                    c.User.Reserved += budget;
                    return Text($"Заказ №{o.Id} запущен! В резерв переведено {budget:0.##} монет.");
                });
            });
            On("userapi/GetOffers", true, c =>
            {
                var mine = c.S.Offers.Where(o => o.CreatorId == c.User.Id).OrderByDescending(o => o.Id);
                var count = c.Int("CountOfItemsToLoad");
                return Json((count > 0 ? mine.Take(count) : mine).Select(o => OfferDto(c.S, o)));
            });
            On("userapi/GetOfferReport", true, c =>
            {
                var o = c.S.Offers.FirstOrDefault(x => x.Id == c.Int("OfferId", "Id") && x.CreatorId == c.User.Id);
                if (o == null) return Text("Заказ не найден", 404);
                return Json(c.S.Completions.Where(x => x.OfferId == o.Id).OrderByDescending(x => x.DateCreated)
                    .Select(x => new CompletionHistoryDto { ExecutorId = x.ExecutorId, CompletionResult = x.Result, DateCreated = x.DateCreated }));
            });
            On("userapi/CancelOffer", true, c =>
            {
                var o = c.S.Offers.FirstOrDefault(x => x.Id == c.Int("OfferId", "Id") && x.CreatorId == c.User.Id);
                if (o == null) return Text("Заказ не найден", 404);
                if (o.Status != Store.Active) return Text("Заказ уже завершён или отменён", 409);
                Close(c.S, o, Store.Cancelled);
                return Text("Заказ остановлен");
            });
            On("userapi/ReportUser", true, c =>
            {
                var o = c.S.Offers.FirstOrDefault(x => x.Id == c.Int("OfferId", "Id") && x.CreatorId == c.User.Id);
                if (o == null) return Text("Заказ не найден", 404);
                var executor = c.Str("ExecutorId");
                if (!c.S.Completions.Any(x => x.OfferId == o.Id && x.ExecutorId == executor)) return Text("Исполнитель не найден в отчёте заказа", 404);
                var text = c.Str("Text", "Comment", "Message", "Annotation");
                if (text == null) return Text("Опишите жалобу", 400);
                c.S.Complaints.Add(new Complaint { Kind = "user", UserId = c.User.Id, OfferId = o.Id, TargetId = executor, Text = text[..Math.Min(text.Length, 250)], DateCreated = DateTimeOffset.UtcNow });
                return Text("Спасибо! Жалоба отправлена и будет рассмотрена.");
            });

            // ---- userapi: tasks
            On("userapi/GetAvailableTasks", true, c =>
            {
                var filter = (OfferType)c.Int("FilterOffer");
                var now = DateTimeOffset.UtcNow;
                return Json(c.S.Offers.Where(o => o.Status == Store.Active && o.CreatorId != c.User.Id && (filter == OfferType.None || o.Type == filter)
                        && (o.GenderTargeting == Gender.ALL || o.GenderTargeting == c.User.Sex)
                        && !c.S.Completions.Any(x => x.OfferId == o.Id && x.ExecutorId == c.User.Id)
                        && !c.S.Complaints.Any(x => x.Kind == "offer" && x.OfferId == o.Id && x.UserId == c.User.Id)
                        && (o.LastCompletedAt == null || o.LastCompletedAt.Value.AddMinutes(o.IntervalRules) <= now)
                        && !(o.Type == OfferType.Friend && o.TargetObjId == c.User.VkId.ToString()))
                    .OrderByDescending(o => o.Reward).ThenBy(o => o.Id).Take(20)
                    .Select(o => new { OfferId = o.Id, o.Type, VkItemId = o.TargetObjId, VkItemLink = o.Link, o.Reward, o.Comment, CreatorsName = c.S.Account(o.CreatorId)?.FirstName }));
            });
            routes["userapi/AcceptCompletion"] = (true, async c =>
            {
                var offerId = c.Int("OfferId");
                var token = c.Str("VkAccessToken");
                Offer o;
                lock (c.S)
                {
                    o = c.S.Offers.FirstOrDefault(x => x.Id == offerId);
                    if (CannotClaim(c.S, c.User, o) is string why) return Json(Refused(why));
                }
                try
                {
                    if (token == null || (long?)(await c.Vk.TokenOwner(token))?["id"] != c.User.VkId)
                        return Json(Refused("Войдите в тот VK, что привязан к аккаунту"));
                    if (!await c.Vk.IsDone(o.Type, o.TargetObjId, o.Link, token, c.User.VkId))
                        return Json(Refused("Задание не выполнено: выполните действие во ВКонтакте и вернитесь"));
                }
                catch (VkException e) { return Json(Refused("Не удалось проверить выполнение во ВКонтакте: " + e.Message)); }
                return Locked(c, () =>
                {
                    if (CannotClaim(c.S, c.User, o) is string why) return Json(Refused(why));
                    var now = DateTimeOffset.UtcNow;
                    c.S.Completions.Add(new Completion { OfferId = o.Id, ExecutorId = c.User.Id, Result = CompletionResult.CompletedSuccessfuly, DateCreated = now });
                    c.S.Account(o.CreatorId).Reserved -= o.PricePerExe;
                    c.S.Credit(c.User, o.Reward, DepositReason.TaskCompletion);
                    if (c.S.Account(c.User.ParentId) is Account parent)
                        c.S.Credit(parent, o.Reward * Store.ReferralShare, DepositReason.ReferalReward, c.User.Id);
                    o.CountOfCompleted++;
                    o.LastCompletedAt = now;
                    if (o.CountOfCompleted >= o.RequestedCount)
                    {
                        Close(c.S, o, Store.Done);
                        c.S.Notify(o.CreatorId, $"Заказ №{o.Id} выполнен", $"Заказ №{o.Id} выполнен: {o.CountOfCompleted} из {o.RequestedCount}.");
                    }
                    return Json(new CompletionResultDto { Result = CompletionResult.CompletedSuccessfuly, Message = $"Начислено {o.Reward:0.##} монет" });
                });
            });
            On("userapi/SendOnModeration", true, c =>
            {
                var text = c.Str("Text");
                if (text == null) return Text("Пустой комментарий", 400);
                c.S.Moderation.Add(new CommentModerationDto { UserId = c.User.Id, OfferId = c.Int("OfferId"), Text = text });
                return Text("Комментарий отправлен на модерацию");
            });
            On("userapi/ReportOffer", true, c =>
            {
                var o = c.S.Offers.FirstOrDefault(x => x.Id == c.Int("OfferId"));
                if (o == null) return Text("Заказ не найден", 404);
                var reason = (ReportOfferReason)c.Int("ReportOfferReason");
                c.S.Complaints.Add(new Complaint { Kind = "offer", UserId = c.User.Id, OfferId = o.Id, Reason = reason, DateCreated = DateTimeOffset.UtcNow });
                return Text(reason == ReportOfferReason.Skipping ? "Задание пропущено и больше не будет показано" : "Жалоба принята, задание больше не будет показано");
            });

            // ---- chat and support
            On("chat/GetMessage", false, c =>
            {
                var after = c.Int("Id");
                var list = after == 0 ? c.S.Chat.TakeLast(50).ToList() : c.S.Chat.Where(m => m.Id > after).ToList();
                return list.Count == 0 ? Results.NoContent() : Json(list);
            });
            On("chat/PostMessage", true, c =>
            {
                var text = c.Str("Message");
                if (text == null) return Text("Пустое сообщение", 400);
                var m = new ChatMessageDto { Id = c.S.Chat.Count + 1, SenderId = c.User.Id, SenderName = $"{c.User.FirstName} {c.User.LastName}".Trim(), Message = text, DateCreated = DateTimeOffset.UtcNow };
                c.S.Chat.Add(m);
                return Json(m);
            });
            On("chat/ReportMessage", true, c =>
            {
                var id = c.Int("Id");
                if (!c.S.Chat.Any(m => m.Id == id)) return Text("Сообщение не найдено", 404);
                c.S.Complaints.Add(new Complaint { Kind = "message", UserId = c.User.Id, TargetId = id.ToString(), DateCreated = DateTimeOffset.UtcNow });
                return Text("Спасибо!");
            });
            On("support/GetFaq", false, c => Json(c.S.Faq));
        }
    }
}
