/*
 * Single-method contract writing a Tajmi Excel export for one company, year and date range.
 */
using System.Threading.Tasks;

namespace Lantavia.UI.ViewModels.Reports.Dafater
{
    public interface IExcelExportTajmiService
    {
        Task<string> ExportToExcelTajmiAsync(string filePath, int companyId, int financialYearId, long fromDate, long toDate);
    }
}
