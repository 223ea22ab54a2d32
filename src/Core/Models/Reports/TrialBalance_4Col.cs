/*
 * A trial balance row with opening and current-period debit and credit amounts; no closing balance
 * is computed here.
 */
namespace Lantavia.Core.Models.Reports
{
    public class TrialBalance4Col
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public string Level { get; set; }

        public decimal OpeningBedehkar { get; set; }
        public decimal OpeningBestankar { get; set; }
        public decimal CurrentPeriodBedehkar { get; set; }
        public decimal CurrentPeriodBestankar { get; set; }


    }
}
