/*
 * Carries one offer between layers, with no logic of its own. It holds the offer's type, currency,
 * link, counts, prices, dates, creator and executor, targeting and completion history.
 */
using Library;
using System;
using System.Collections.Generic;

namespace DataTransferObjectsLib
{
    public sealed class OfferDto
    {
        public int Id { get; set; }
        public OfferType Type { get; set; }
        public PaymentCurrency Currency { get; set; }
        public string Link { get; set; }
        public int RequestedCount { get; set; }
        public decimal PricePerExe { get; set; }
        public decimal Budget { get; set; }
        /// <summary>
        /// Both dates are nullable, so an offer that is not yet created or completed can leave them
        /// null.
        /// </summary>
        public DateTimeOffset? DateCreated { get; set; }
        public DateTimeOffset? DateCompleted { get; set; }
        public string Comment { get; set; }
        public string UserId { get; set; }
        public string ExecutorId { get; set; }
        /// <summary>
        /// The status travels as free text, not as an enum.
        /// </summary>
        public string OfferStatus { get; set; }
        public string TargetObjId { get; set; }
        public int CountOfCompleted { get; set; }
        public decimal Reward { get; set; }
        public int IntervalRules { get; set; }
        public Gender GenderTargeting { get; set; }
        /// <summary>
        /// This list has no initializer, so it is null until a caller assigns it.
        /// </summary>
        public List<CompletionHistoryDto> CompletionHistoryDtos { get; set; }
        public string CreatorsName { get; set; }
        public OfferType FilterOffer { get; set; }
        public string AppVersion { get; set; }
        public string SecurityStamp { get; set; }
    }
}
