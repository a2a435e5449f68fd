/*
 * Holds display data for one referred user: name, ruble and in-app currency totals, and
 * registration time kept both as a formatted string and as the raw offset.
 */
using System;

namespace Helpers
{
    public class ReferalViewModel
    {
        public string ReferalName { get; private set; }
        public decimal RublesTotal { get; private set; }
        public decimal InAppCurrencyTotal { get; private set; }
        public string DateRegistered { get; private set; }
        public DateTimeOffset DateRegisteredOffset { get; set; }
        public ReferalViewModel(string referalName, decimal rublesTotal, decimal inAppurrencyTotal, DateTimeOffset dateRegistered)
        {
            ReferalName = referalName;
            RublesTotal = rublesTotal;
            InAppCurrencyTotal = inAppurrencyTotal;
            // The month name follows the current culture; the brackets and the space after the
            // first colon appear literally in the text.
            DateRegistered = dateRegistered.ToString("dd MMMM, yyyy, [HH: mm:ss]");
            DateRegisteredOffset = dateRegistered;
        }

    }
}
