/*
 * Describes one withdrawal request: the user, amount, target account, payout provider, creation
 * time and withdrawal status.
 */
using Library;
using System;

namespace DataTransferObjectsLib
{
    public class PayoutDto
    {
        public string UserId { get; set; }
        public decimal Amount { get; set; }
        public string Account { get; set; }
        public PayoutProvider PayOutProvider { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public WithdrawalStatus WithdrawalStatus { get; set; }
    }
}
