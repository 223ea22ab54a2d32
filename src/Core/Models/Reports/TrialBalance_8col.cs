/*
 * A trial balance row with opening, current-period, pre-adjustment closing and final closing debit
 * and credit amounts. Unlike TrialBalance6Col, none of these values are derived, so whoever fills
 * the row must set every closing figure.
 */
namespace Lantavia.Core.Models.Reports
{
    public class TrialBalance8Col
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public string Level { get; set; }

        public decimal OpeningBedehkar { get; set; }
        public decimal OpeningBestankar { get; set; }
        public decimal CurrentPeriodBedehkar { get; set; }
        public decimal CurrentPeriodBestankar { get; set; }

        public decimal ClosingBedehkarBeforeAdjustment { get; set; }
        public decimal ClosingBestankarBeforeAdjustment { get; set; }

        public decimal ClosingBedehkar { get; set; }
        public decimal ClosingBestankar { get; set; }
    }
}
