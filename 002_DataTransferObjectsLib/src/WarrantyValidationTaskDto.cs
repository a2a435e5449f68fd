/*
 * Describes a check on one offer option: the creator, the VK item id and link, the price per
 * execution, the offer type and the currency.
 */
using Library;

namespace DataTransferObjectsLib
{
    public class WarrantyValidationTaskDto
    {
        public int OfferUserOptionId { get; set; }
        public string OfferCreatorId { get; set; }
        public string VkItemId { get; set; }
        public string VkItemLink { get; set; }
        public decimal PricePerExe { get; set; }
        public OfferType Type { get; set; }
        public PaymentCurrency Currency { get; set; }
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        public bool Failed { get; set; }
    }
}
