/*
 * A ledger report filter that adds, on top of the shared company, year, date and paging fields:
 * the main account, an optional opposite account id, the document type and status, an amount range
 * and an approval flag; AllowMixedMahiyat starts false.
 */
using Lantavia.Core.Enums;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Models.Reports.Filter
{
    public class LedgerReportFilter : ReportFilterBase
    {
        public Hesab MainAccount { get; set; }
        public int? OppositeAccountId { get; set; }
        public NoeSanadEnum? SanadType { get; set; }
        public VaziatSanadEnum? SanadStatus { get; set; }
        public decimal? AmountFrom { get; set; }
        public decimal? AmountTo { get; set; }
        public bool? OnlyApproved { get; set; }
        public bool AllowMixedMahiyat { get; set; } = false;
    }
}
