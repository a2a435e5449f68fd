// Stands in for the promotion service's database: accounts, tokens, balances, deposits, orders, completions, purchases, notifications, chat, complaints.
using System.Security.Cryptography;
using DataTransferObjectsLib;
using Library;
using Newtonsoft.Json;

namespace PromotionBackend
{
    public class Account
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Gender Sex { get; set; }
        public long VkId { get; set; }
        public string UniqueId { get; set; }
        public string ParentId { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public decimal InApp { get; set; }
        public decimal Reserved { get; set; }
        public DateTimeOffset? LastDailyBonus { get; set; }
    }

    public class Offer
    {
        public int Id { get; set; }
        public string CreatorId { get; set; }
        public OfferType Type { get; set; }
        public string Link { get; set; }
        public string TargetObjId { get; set; }
        public int RequestedCount { get; set; }
        public decimal PricePerExe { get; set; }
        public decimal Reward { get; set; }
        public int IntervalRules { get; set; }
        public Gender GenderTargeting { get; set; }
        public string Comment { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public DateTimeOffset? DateCompleted { get; set; }
        public string Status { get; set; }
        public int CountOfCompleted { get; set; }
        public DateTimeOffset? LastCompletedAt { get; set; }
    }

    public class Completion
    {
        public int OfferId { get; set; }
        public string ExecutorId { get; set; }
        public CompletionResult Result { get; set; }
        public DateTimeOffset DateCreated { get; set; }
    }

    public class Deposit
    {
        public string UserId { get; set; }
        public decimal Amount { get; set; }
        public DepositReason Reason { get; set; }
        public string ByReferalId { get; set; }
        public DateTimeOffset DateCreated { get; set; }
    }

    public class Purchase
    {
        public string Token { get; set; }
        public string ProductId { get; set; }
        public string UserId { get; set; }
        public int Coins { get; set; }
        public DateTimeOffset Date { get; set; }
    }

    /// <summary>A launch notification is shown once at sign-in; the others are listed on the notifications page.</summary>
    public class Notification
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public string Text { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public bool Read { get; set; }
        public bool Launch { get; set; }
    }

    /// <summary>A complaint or skip: Kind is "offer" (Reason set), "user" (TargetId = executor) or "message" (TargetId = message id).</summary>
    public class Complaint
    {
        public string Kind { get; set; }
        public string UserId { get; set; }
        public int OfferId { get; set; }
        public string TargetId { get; set; }
        public ReportOfferReason Reason { get; set; }
        public string Text { get; set; }
        public DateTimeOffset DateCreated { get; set; }
    }

    /// <summary>A mail the service would send (password reset); kept here since no mail leaves this machine.</summary>
    public class Mail
    {
        public string To { get; set; }
        public string Text { get; set; }
        public DateTimeOffset DateCreated { get; set; }
    }

    public class Store
    {
        public const decimal DailyBonusCoins = 5, PromoCodeCoins = 25, AdRewardCoins = 10, ReferralShare = 0.1m;
        public const int AdViewsPerDay = 5;
        public const string Active = "Выполняется", Cancelled = "Отменено", Done = "Выполнено";

        public List<Account> Accounts { get; set; } = new();
        public Dictionary<string, string> Tokens { get; set; } = new();
        public List<Offer> Offers { get; set; } = new();
        public List<Completion> Completions { get; set; } = new();
        public List<Deposit> Deposits { get; set; } = new();
        public List<Purchase> Purchases { get; set; } = new();
        public List<Notification> Notifications { get; set; } = new();
        public List<ChatMessageDto> Chat { get; set; } = new();
        public List<Complaint> Complaints { get; set; } = new();
        public List<CommentModerationDto> Moderation { get; set; } = new();
        public List<Mail> Mails { get; set; } = new();
        /// <summary>Rewarded-ad transactions already credited, with their dates (the daily count is read from them).</summary>
        public Dictionary<string, DateTimeOffset> AdRewards { get; set; } = new();
        public List<string> Products { get; set; } = new() { "coins100", "coins300", "coins500", "coins1000" };
        public List<FaqDto> Faq { get; set; } = new()
        {
            new FaqDto { Title = "Как заработать монеты?", Detail = "Задания, бонусы, рефералы", Text = "Выполняйте задания на странице «Заработать монеты», забирайте ежедневный бонус и приглашайте друзей по своему промокоду." },
            new FaqDto { Title = "Что такое резерв?", Detail = "Монеты под активные заказы", Text = "При запуске заказа его бюджет переходит в резерв. За каждое выполнение из резерва списывается цена, при отмене остаток возвращается на баланс." },
            new FaqDto { Title = "Почему не засчитано задание?", Detail = "Проверка выполнения", Text = "Задание проверяется во ВКонтакте с того аккаунта, что привязан к приложению. Убедитесь, что действие выполнено этим аккаунтом." }
        };
        [JsonIgnore] public string File { get; set; }

        public static Store Load(string folder)
        {
            if (string.IsNullOrEmpty(folder)) return new Store();
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "backend.json");
            var store = System.IO.File.Exists(file) ? JsonConvert.DeserializeObject<Store>(System.IO.File.ReadAllText(file),
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace }) : new Store();
            store.File = file;
            return store;
        }

        public void Save()
        {
            if (File != null) System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(this));
        }

        public Account Account(string id) => id == null ? null : Accounts.FirstOrDefault(a => a.Id == id);
        public Account ByEmail(string email) => Accounts.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
        public Account ByCode(string code) => Accounts.FirstOrDefault(a => string.Equals(a.UniqueId, code?.Trim(), StringComparison.OrdinalIgnoreCase));

        public Account NewAccount(string firstName, string lastName)
        {
            var code = "";
            while (code.Length == 0 || ByCode(code) != null)
                code = new string(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]).ToArray());
            var a = new Account { Id = Guid.NewGuid().ToString(), FirstName = firstName, LastName = lastName, UniqueId = code, DateCreated = DateTimeOffset.UtcNow };
            Accounts.Add(a);
            return a;
        }

        public string IssueToken(Account a)
        {
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Tokens[token] = a.Id;
            return token;
        }

        /// <summary>Credits (or with a negative amount, debits) the free balance and records why.</summary>
        public void Credit(Account a, decimal amount, DepositReason reason, string byReferalId = null)
        {
            a.InApp += amount;
            Deposits.Add(new Deposit { UserId = a.Id, Amount = amount, Reason = reason, ByReferalId = byReferalId, DateCreated = DateTimeOffset.UtcNow });
        }

        public void Notify(string userId, string title, string text, bool launch = false) =>
            Notifications.Add(new Notification { Id = Notifications.Count + 1, UserId = userId, Title = title, Detail = title, Text = text, Launch = launch, DateCreated = DateTimeOffset.UtcNow });

        public static string Hash(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32));
        }

        public static bool Verify(string password, string hash)
        {
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(hash)) return false;
            var parts = hash.Split(':');
            var expected = Convert.FromBase64String(parts[1]);
            return CryptographicOperations.FixedTimeEquals(expected, Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[0]), 10000, HashAlgorithmName.SHA256, 32));
        }

        public bool DailyBonusAvailable(Account a) => a.LastDailyBonus?.UtcDateTime.Date != DateTime.UtcNow.Date;
        public int AdViewsToday(Account a) => AdRewards.Count(r => r.Key.StartsWith(a.Id + ":") && r.Value.UtcDateTime.Date == DateTime.UtcNow.Date);
    }
}
