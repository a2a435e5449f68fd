/*
 * Static wrappers over Backend.PostAsync for the app's pages. Each call names the base address, a
 * controller ("userapi" for user actions, "account" for sign-in and password actions), the action
 * and a request body. The body is mostly an AspNetUserDto with only the needed fields set, plus
 * the JWT where the call takes one. The pending response is then read with SucceedsAsync,
 * TextAsync or ReadAsync<T>. A few methods turn the returned DTOs into view models with display
 * strings and colours.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DataTransferObjectsLib;
using Library;
using Utils;
using VkNet;
using Xamarin.Forms;

namespace Helpers
{
    /// <summary>
    /// Backend calls of the pages. Texts the server answers are returned as they are, to be shown.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The custom id travels in UniqueId, the same field SetParent uses for a promo code; only
        /// the action name tells the two requests apart.
        /// </summary>
        public static Task<bool> SetCustomUniqueId(string baseAddress, string jwt, string customId, string userId) =>
            Backend.PostAsync(baseAddress, "userapi", "SetCustomUniqueId", new AspNetUserDto { UserId = userId, UniqueId = customId }, jwt).SucceedsAsync();

        public static Task<string> SetParent(string baseAddress, string jwt, string promoCode, string userId) =>
            Backend.PostAsync(baseAddress, "userapi", "SetParent", new AspNetUserDto { UserId = userId, UniqueId = promoCode }, jwt).TextAsync();

        /// <summary>The server checks the action on VK itself, with the user's VK token.</summary>
        public static Task<CompletionResultDto> AcceptCompletion(int offerId, string userId, string baseAddress, string jwt, VkApi vk, string appBuild) =>
            Backend.PostAsync(baseAddress, "userapi", "AcceptCompletion", new AspNetUserDto
            {
                UserId = userId, OfferId = offerId, AppVersion = appBuild, VkId = vk.UserId ?? 0, VkAccessToken = vk.Token
            }, jwt).ReadAsync<CompletionResultDto>();

        /// <summary>
        /// The reason is sent as the ReportOfferReason enum value along with the user and offer
        /// ids.
        /// </summary>
        public static Task<string> ReportTheOffer(string baseAddress, string userId, int offerId, ReportOfferReason reason, string jwt) =>
            Backend.PostAsync(baseAddress, "userapi", "ReportOffer", new ReportOfferDto { UserId = userId, OfferId = offerId, ReportOfferReason = reason }, jwt).TextAsync();

        public static async Task<IEnumerable<CompletionUnitViewModel>> GetOfferReportAsViewModelsOfCompletionUnits(string userId, int offerId, string baseAddress, string jwt)
        {
            var completions = await Backend.PostAsync(baseAddress, "userapi", "GetOfferReport", new AspNetUserDto { UserId = userId, OfferId = offerId }, jwt)
                .ReadAsync<List<CompletionHistoryDto>>();
            // Each history entry becomes a row. A successful result reads "Выполнено" and any
            // other result "Не выполнено", with the creation time, when present, appended in
            // parentheses as day.month.year hours:minutes. The colour is green or red to match.
            // ToList builds the rows once, so enumerating the result again does not repeat the
            // mapping.
            return completions.Select(c => new CompletionUnitViewModel
            {
                ExecutorId = c.ExecutorId,
                CompletionResultString = (c.CompletionResult == CompletionResult.CompletedSuccessfuly ? "Выполнено" : "Не выполнено")
                    + (c.DateCreated.HasValue ? $" ({c.DateCreated.Value:dd.MM.yyyy HH:mm})" : ""),
                Color = c.CompletionResult == CompletionResult.CompletedSuccessfuly ? Color.Green : Color.Red
            }).ToList();
        }

        /// <summary>
        /// Posts to the CancelOffer action; the offer and user ids are the only fields set.
        /// </summary>
        public static Task<bool> CancellCampaign(int offerId, string userId, string jwt, string baseAddress) =>
            Backend.PostAsync(baseAddress, "userapi", "CancelOffer", new AspNetUserDto { UserId = userId, OfferId = offerId }, jwt).SucceedsAsync();

        /// <summary>
        /// The reported user goes in ExecutorId and the complaint text in Comment, with the offer's
        /// id in Id.
        /// </summary>
        public static Task<string> ReportUser(string baseAddress, int offerId, string userId, string executorId, string text, string jwt) =>
            Backend.PostAsync(baseAddress, "userapi", "ReportUser", new OfferDto { Id = offerId, UserId = userId, ExecutorId = executorId, Comment = text }, jwt).TextAsync();

        public static async Task<ReferalViewModelV2> GetListOfReferalViewModels(string baseAddress, string userId, string jwt, int count)
        {
            // count is sent as CountOfItemsToLoad, the number of referral rows asked for.
            var referals = await Backend.PostAsync(baseAddress, "userapi", "GetReferals", new AspNetUserDto { UserId = userId, CountOfItemsToLoad = count }, jwt)
                .ReadAsync<ReferalDtoV2>();
            // Rows are converted one by one, while the totals of referrals and coins are taken
            // from the response unchanged.
            return new ReferalViewModelV2
            {
                ReferalViewModels = referals.ReferalDtos.Select(r => new ReferalViewModel(r.Name, r.TotalRubles, r.TotalInAppCurrency, r.DateRegistered)).ToList(),
                TotalReferals = referals.TotalReferals,
                TotalCoins = referals.TotalCoinsByReferals
            };
        }

        public static async Task<IEnumerable<OfferViewModel>> GetOfferViewModels(string userId, string jwt, string baseAddress, int count)
        {
            var offers = await Backend.PostAsync(baseAddress, "userapi", "GetOffers", new AspNetUserDto { UserId = userId, CountOfItemsToLoad = count }, jwt)
                .ReadAsync<List<OfferDto>>();
            // Progress joins the completed and requested counts, so 3 of 10 gives "3/10".
            // DateCreated is null when the offer has no date, and OfferDtoAsObject keeps the whole
            // DTO alongside the display strings.
            return offers.Select(o => new OfferViewModel
            {
                OfferType = EnumsToNames.GetNameOfOfferType(o.Type),
                Status = o.OfferStatus,
                Progress = $"{o.CountOfCompleted}/{o.RequestedCount}",
                DateCreated = o.DateCreated?.ToString("dd.MM.yyyy HH:mm"),
                OfferDtoAsObject = o
            }).ToList();
        }

        /// <summary>
        /// Account calls send no JWT; only the email is filled.
        /// </summary>
        public static Task<string> ResetPassword(string baseAddress, string email) =>
            Backend.PostAsync(baseAddress, "account", "ResetPassword", new AspNetUserDto { Email = email }).TextAsync();

        /// <summary>
        /// The parameters come as old password, new password, email and then address, unlike most
        /// methods here, which take the address first.
        /// </summary>
        public static Task<string> ChangePassword(string oldPassword, string newPassword, string email, string baseAddress) =>
            Backend.PostAsync(baseAddress, "account", "ChangePassword", new ChangePasswordDto { Email = email, OldPassword = oldPassword, NewPassword = newPassword }).TextAsync();

        /// <summary>The address of the VK sign-in page; it redirects with the token in the fragment. Empty when the server
        /// gives none: the callers show their own message for that.</summary>
        public static async Task<string> GetAuthVkSource(string baseAddress)
        {
            // The request has no body. Only HttpRequestException is turned into the empty string;
            // any other failure reaches the caller.
            try { return await Backend.PostAsync(baseAddress, "account", "GetAuthVkSource", null).ReadAsync<string>(); }
            catch (HttpRequestException) { return string.Empty; }
        }
    }
}
