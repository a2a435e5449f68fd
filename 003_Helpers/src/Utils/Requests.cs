/*
 * Thin request classes, one per backend action, each wrapping Backend.PostAsync with a controller
 * name ("userapi", "support" or "chat"), the action name, an optional body and usually the JWT.
 * Most read the response into a bool, a string or a list of DTOs. TopUpPurchased reads success
 * instead, and SendOnModeration returns the pending post without reading it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DataTransferObjectsLib;

namespace Utils
{
    public static class GetNotificationsRequest
    {
        /// <summary>
        /// No body is sent here or in GetNotifications; the user is identified by the JWT alone.
        /// </summary>
        public static Task<bool> IsThereAnyUnreadNotification(string jwt, string baseAddress) =>
            Backend.PostAsync(baseAddress, "userapi", "IsThereAnyUnreadNotification", null, jwt).ReadAsync<bool>();

        public static Task<List<NotificationDto>> GetNotifications(string jwt, string baseAddress) =>
            Backend.PostAsync(baseAddress, "userapi", "GetNotifications", null, jwt).ReadAsync<List<NotificationDto>>();
    }

    public static class GetLaunchNotificationRequest
    {
        /// <summary>
        /// The app build is sent as AppVersion together with the user id.
        /// </summary>
        public static Task<string> GetLaunchNotification(string baseAddress, string jwt, string userId, string appBuild) =>
            Backend.PostAsync(baseAddress, "userapi", "GetLaunchNotification", new AspNetUserDto { UserId = userId, AppVersion = appBuild }, jwt).ReadAsync<string>();
    }

    public static class IsDailyBonusAvailableRequest
    {
        public static Task<bool> IsDailyBonusAvailable(string userId, string jwt, string baseAddress) =>
            Backend.PostAsync(baseAddress, "userapi", "IsDailyBonusAvailable", new AspNetUserDto { UserId = userId }, jwt).ReadAsync<bool>();
    }

    public static class IsRewardedAdAvailableRequest
    {
        public static Task<bool> IsRewardedAdAvailable(string userId, string jwt, string baseAddress) =>
            Backend.PostAsync(baseAddress, "userapi", "IsRewardedAdAvailable", new AspNetUserDto { UserId = userId }, jwt).ReadAsync<bool>();
    }

    public static class CanAskForPromoCodeRequest
    {
        public static Task<bool> CanAskForPromoCode(string userId, string jwt, string baseAddress) =>
            Backend.PostAsync(baseAddress, "userapi", "CanAskForPromoCode", new AspNetUserDto { UserId = userId }, jwt).ReadAsync<bool>();
    }

    public static class GetListOfProducts
    {
        /// <summary>
        /// Only the user id is sent; the answer is read as a plain list of strings.
        /// </summary>
        public static Task<List<string>> GetListOfProductsAsync(string userId, string baseAddress, string jwt) =>
            Backend.PostAsync(baseAddress, "userapi", "GetListOfProducts", new AspNetUserDto { UserId = userId }, jwt).ReadAsync<List<string>>();
    }

    public static class SendInAppPurchToServer
    {
        /// <summary>
        /// The purchase DTO is posted as the body itself, not wrapped in an AspNetUserDto.
        /// </summary>
        public static Task<bool> TopUpPurchased(PurchaseDto purchase, string baseAddress, string jwt) =>
            Backend.PostAsync(baseAddress, "userapi", "TopUpPurchased", purchase, jwt).SucceedsAsync();
    }

    public static class GetFaqRequest
    {
        /// <summary>
        /// Sent without a JWT or body, as is GetCreatingTaskHelp below.
        /// </summary>
        public static Task<List<FaqDto>> GetFaqCollection(string baseAddress) =>
            Backend.PostAsync(baseAddress, "support", "GetFaq", null).ReadAsync<List<FaqDto>>();
    }

    public static class ReportMessageRequest
    {
        /// <summary>
        /// The message is identified only by Id in a ChatMessageDto. The string read from the
        /// response is hidden by the Task return type, so callers learn only completion or failure.
        /// </summary>
        public static Task SendReport(string baseAddress, int messageId, string jwt) =>
            Backend.PostAsync(baseAddress, "chat", "ReportMessage", new ChatMessageDto { Id = messageId }, jwt).ReadAsync<string>();
    }

    public static class SendOnModerationRequest
    {
        /// <summary>
        /// The post task is returned as is; no response is read.
        /// </summary>
        public static Task SendOnModeration(string baseAddress, string jwt, string userId, int offerId, string text) =>
            Backend.PostAsync(baseAddress, "userapi", "SendOnModeration", new CommentModerationDto { UserId = userId, OfferId = offerId, Text = text }, jwt);
    }

    public static class GetCreatingTaskHelpRequest
    {
        public static Task<string> GetCreatingTaskHelp(string baseAddress) =>
            Backend.PostAsync(baseAddress, "userapi", "GetCreatingTaskHelp", null).ReadAsync<string>();
    }
}
