/*
 * Carries a user's account data, balances, profile fields and sign-in tokens as plain settable
 * properties with no logic of its own. One instance can also carry request parameters such as an
 * offer filter, a page size or an app version.
 */
using Library;
using System;

namespace DataTransferObjectsLib
{
    public sealed class AspNetUserDto
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public decimal InAppCurrencyBalance { get; set; }
        public decimal RubleBalance { get; set; }
        public string UniqueId { get; set; }
        public long VkId { get; set; }
        public decimal RubleWallet { get; set; }
        public decimal InAppCurrencyWallet { get; set; }
        public decimal ReservedInAppBalance { get; set; }
        public Gender Sex { get; set; }
        public string Annotation { get; set; }

        public string JwtToken { get; set; }
        /// <summary>
        /// Repeats the three balance values above in nested form. Nothing in this class keeps the
        /// two in step, so a caller must fill whichever one the receiver reads.
        /// </summary>
        public BalanceDto BalanceDto { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public OfferType FilterOffer { get; set; }
        public int CountOfItemsToLoad { get; set; }
        public string VkAccessToken { get; set; }
        public int OfferId { get; set; }
        public string AppVersion { get; set; }
        public string AppleAuthCode { get; set; }
        public string AppleJwtToken { get; set; }
        public string AppleUserIdNotVerified { get; set; }
    }
}
