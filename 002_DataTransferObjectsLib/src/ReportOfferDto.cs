/*
 * Reports one offer by its id on behalf of a user, with a reason.
 */
using Library;

namespace DataTransferObjectsLib
{
    public class ReportOfferDto
    {
        public string UserId { get; set; }
        public int OfferId { get; set; }
        public ReportOfferReason ReportOfferReason { get; set; }
    }
}
