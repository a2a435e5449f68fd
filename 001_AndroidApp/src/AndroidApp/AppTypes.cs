using System.Threading.Tasks;

namespace AndroidApp
{
    public enum MenuOption
    {
        VkMenu,
        HomePage,
        CreateOrderPage,
        GetTasksPage,
        MyOrdersPage,
        CustomerSupportPage,
        DepositsPage,
        ReferalPage,
        ChatPage,
        OptionsMenu,
        AboutPage
    }

    /// <summary>
    /// One coin pack of the store, as a row of the top-up list.
    /// </summary>
    public class TopUp
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Discription { get; set; }
        public string Price { get; set; }
        public string Payload { get; set; }
        public string CountOfCoins { get; set; }
    }

    /// <summary>
    /// What Sign in with Apple hands back.
    /// </summary>
    public class AppleAccount
    {
        public string Token { get; set; }
        public string Email { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string AuthCode { get; set; }
    }

    /// <summary>
    /// Sign in with Apple, given by the platform through DependencyService where it exists.
    /// </summary>
    public interface IAppleSignInService
    {
        bool IsAvailable { get; }
        Task<AppleAccount> SignInAsync();
    }
}

namespace AndroidApp.PlatformDepended
{
    /// <summary>
    /// Clears the web views' cookies, so the next sign-in can pick another account. Given by the
    /// platform through DependencyService.
    /// </summary>
    public interface ICookieCleaner
    {
        void ClearCookies();
    }
}

namespace FontAwesome
{
    public static class FontAwesome5Solid
    {
        public const string Star = "\uf005";
    }

    public static class FontAwesome5Brands
    {
        public const string Telegram = "\uf2c6";
    }
}
