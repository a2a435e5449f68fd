/*
 * Wraps a list of referrals with a count and a coin total; nothing here derives the totals from
 * the list.
 */
using System.Collections.Generic;

namespace DataTransferObjectsLib
{
    public class ReferalDtoV2
    {
        public List<ReferalDto> ReferalDtos { get; set; }
        public int TotalReferals { get; set; }
        public decimal TotalCoinsByReferals { get; set; }
    }
}
