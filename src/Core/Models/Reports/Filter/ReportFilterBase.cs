/*
 * Fields every report filter shares: the company and financial year ids, a date range as Unix
 * timestamps, and optional page number and page size.
 */
namespace Lantavia.Core.Models.Reports.Filter
{
    public abstract class ReportFilterBase
    {
        public int CompanyId { get; set; }
        public int FinancialYearId { get; set; }
        public long FromDateUnix { get; set; }
        public long ToDateUnix { get; set; }
        public int? Page { get; set; }
        public int? PageSize { get; set; }
    }
}
