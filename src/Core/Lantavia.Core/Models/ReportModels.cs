/*
 * Two plain report row types with no logic. AccountBalanceItem holds debit and credit totals and a
 * balance for each account. AccountReportRow holds one document line: its number, its date both as
 * a Unix value and as text, Kol, Moein and Tafsili codes and titles, the amounts and a remaining
 * balance, all set by the caller.
 */
namespace Lantavia.Core.Models
{
    public class AccountBalanceItem
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public decimal Bedehkar { get; set; }
        public decimal Bestankar { get; set; }
        public decimal Balance { get; set; } // مانده حساب
    }

    public class AccountReportRow
    {
        public string  SanadNumber { get; set; }
        public long TarikhSanadUnix { get; set; }
        public string TarikhSanadString { get; set; }
        public string SharhSanad { get; set; }
        public string HesabKolCode { get; set; }
        public string HesabKolTitle { get; set; }
        public string HesabMoeinCode { get; set; }
        public string HesabMoeinTitle { get; set; }
        public string HesabTafsiliCode { get; set; }
        public string HesabTafsiliTitle { get; set; }
        public decimal Bedehkar { get; set; }
        public decimal Bestankar { get; set; }
        public decimal Mandeh { get; set; }
    }

}
