/*
 * Validates vouchers against the backend. Current lazily creates one shared AdService, and
 * CheckVoucher appends /Voucher/Validate to the base URL from Constants, then posts the voucher
 * through BaseService.Post and returns the deserialized response.
 */
using Lib.Entity;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Service
{


    public class AdService : BaseService
    {
        static AdService cInstance;
        public static AdService Current
        {
            get
            {
                if (cInstance == null)
                    cInstance = new AdService();

                return cInstance;
            }
        }

        public AdService() : base() { }

        public async Task<ValidateVoucherResponse> CheckVoucher(Entity.Voucher voucher, CancellationToken ct)
        {
            var url = $"{Constants.GetUrl}/Voucher/Validate";
            return await Post<ValidateVoucherResponse>(url, voucher, ct);
        }
    }
}
