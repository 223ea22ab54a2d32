/*
 * Holds an account id with one debit amount and one credit amount.
 */
namespace Lantavia.Core.Models.General
{
    // Summary per account
    public class SanadItemSummary
    {
        public int HesabId { get; set; }
        public decimal MablaghBedehkar { get; set; }
        public decimal MablaghBestankar { get; set; }
    }
}
