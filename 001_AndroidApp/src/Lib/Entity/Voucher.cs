/*
 * Request and response shapes for voucher validation: Voucher carries the code that is sent, and
 * ValidateVoucherResponse holds the result and DebitorName.
 */
namespace Lib.Entity
{
    public class Voucher
    {
        public Voucher() { }

        public string Code { get; set; }
    }

    public class ValidateVoucherResponse
    {
        public ValidateVoucherResponse() { }

        public enum VoucherValidation
        {
            Valid = 0,
            Invalid = 1,
            DoNotExist = 2
        }

        public VoucherValidation Result { get; set; }
        public string DebitorName { get; set; }
    }
}
