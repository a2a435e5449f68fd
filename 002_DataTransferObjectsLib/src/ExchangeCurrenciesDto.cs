/*
 * Names a user, an amount to remove and an amount to add in a currency exchange.
 */
namespace DataTransferObjectsLib
{
    public class ExchangeCurrenciesDto
    {
        public string UserId { get; set; }
        public decimal ToRemove { get; set; }
        public decimal ToAdd { get; set; }
    }
}
