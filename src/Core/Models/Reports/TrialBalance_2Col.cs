/*
 * A trial balance row with a code, a title, level text and final debit and credit balances.
 */
namespace Lantavia.Core.Models.Reports
{
    public class TrialBalance2Col
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public decimal FinalBedehkar { get; set; }
        public decimal FinalBestankar { get; set; }
        public string Level { get; set; }
    }
}
