/*
 * Carries a list of ReferalViewModel rows plus separately set totals for referrals and coins.
 */
using System.Collections.Generic;

namespace Helpers
{
    public class ReferalViewModelV2
    {
        public List<ReferalViewModel> ReferalViewModels { get; set; }

        public int TotalReferals { get; set; }
        public decimal TotalCoins { get; set; }
    }
}
