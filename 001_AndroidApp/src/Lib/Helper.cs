/*
 * Lazily creates one shared Helper whose private constructor makes a cancellation token source.
 * CheckVoucher passes a voucher to AdService.Current with that source's token and returns the
 * awaited validation response.
 */
using Lib.Entity;
using System;
using System.Threading.Tasks;

namespace Lib
{
    public class Helper
    {
        static Helper cCurrentInstance;
        private Helper() { DefaultCts = new System.Threading.CancellationTokenSource(); }
        public static Helper Current
        {
            get
            {
                if (Helper.cCurrentInstance == null)
                    cCurrentInstance = new Helper();

                return Helper.cCurrentInstance;
            }
        }

        /// <summary>
        /// Shared by every request made through this helper, so cancelling this source cancels all
        /// of them at once.
        /// </summary>
        internal readonly System.Threading.CancellationTokenSource DefaultCts;

        public async Task<ValidateVoucherResponse> CheckVoucher(Voucher voucher)
        {
            return await Lib.Service.AdService.Current.CheckVoucher(voucher, this.DefaultCts.Token);
        }
    }
}
