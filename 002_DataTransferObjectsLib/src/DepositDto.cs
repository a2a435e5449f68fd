/*
 * Describes one deposit: its amount, time, reason and currency.
 */
using Library;
using System;

namespace DataTransferObjectsLib
{
    public class DepositDto
    {
        public decimal Amount { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public DepositReason DepositReason { get; set; }
        public PaymentCurrency CurrencyType { get; set; }
        /// <summary>
        /// Holds the id of the referral linked to the deposit, and stays null when not set.
        /// </summary>
        public string ByReferalId { get; set; }
    }
}
