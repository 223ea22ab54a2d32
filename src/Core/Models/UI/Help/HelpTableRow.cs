/*
 * One table row naming an account with its debit and credit amounts.
 */
namespace Lantavia.Core.Models.UI.Help
{
    public class HelpTableRow
    {
        public string Account { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
    }
}
