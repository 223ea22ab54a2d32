/*
 * Ledger report contract returning GardashHasabDisplay rows, either from a filter object or from
 * one account's id, company, year and Unix-time date range.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantavia.Core.Models.Reports.Filter;
using Lantavia.Core.Models.UI;

namespace Lantavia.UI.ViewModels.Reports.Accounts
{
    // BL.Reports.Accounts (سرویس گزارش‌های حسابداری – مانند Ledger)
    public interface ILedgerReportService
    {
        Task<List<GardashHasabDisplay>> GetLedgerAsync(LedgerReportFilter filter);
        Task<List<GardashHasabDisplay>> GetLedgerItemsAsync(int accountId, int companyId, int financialYearId, long fromDateUnix, long toDateUnix);
    }
}
