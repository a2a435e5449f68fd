/*
 * Plain data holder for one deposit's text fields and its creation time.
 */
using System;

namespace AndroidApp
{
    public class DepositsViewModel
    {
        public string HowMany { get; set; }
        public string Reason { get; set; }
        public string DateDeposited { get; set; }

        /// <summary>
        /// Recomputed on each read; null parts concatenate as empty, so the separating space always
        /// remains.
        /// </summary>
        public string Discription { get => Reason + " " + DateDeposited; }

        public DateTimeOffset DateCreated { get; set; }
    }
}
