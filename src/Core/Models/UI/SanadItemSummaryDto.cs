/*
 * A per-Kol-account total row with gross debit and credit sums, a description, and netted values
 * derived from the two sums.
 */
using System;

namespace Lantavia.Core.Models.UI
{
    public class SanadItemSummaryDto
    {
        public int KolHesabId { get; set; }
        public string KolHesabCode { get; set; }
        public string KolHesabTitle { get; set; }
     
        public decimal JamBedehkar { get; set; }
        public decimal JamBestankar { get; set; }




        /// <summary>
        /// Nets the two sums so that at most one side is positive; for example, debit 700 and
        /// credit 300 give 400 here and 0 in JamBestankarNet.
        /// </summary>
        public decimal JamBedehkarNet => Math.Max(JamBedehkar - JamBestankar, 0);
        public decimal JamBestankarNet => Math.Max(JamBestankar - JamBedehkar, 0);

        public string SharhRadif { get; set; }
    }
}
