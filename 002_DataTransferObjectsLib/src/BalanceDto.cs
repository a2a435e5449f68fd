/*
 * Groups three decimal balances: rubles, in-app currency and a reserved amount.
 */
namespace DataTransferObjectsLib
{
    public class BalanceDto
    {
        public decimal Ruble { get; set; }
        public decimal InApp { get; set; }
        public decimal Reserved { get; set; }
    }
}
