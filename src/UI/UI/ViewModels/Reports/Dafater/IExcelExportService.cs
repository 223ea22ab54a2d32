/*
 * Export contract: validate one company and year's sanad items over a date range, then write them
 * to Excel or CSV at filePath. Ids here are long, unlike the int ids in other services.
 */
using System.Threading.Tasks;

namespace Lantavia.UI.ViewModels.Reports.Dafater
{
    public interface IExcelExportService
    {
        Task<ExportValidationResult> ValidateSanadItemsForExportAsync(long companyId, long financialYearId, long fromDate, long toDate );
        Task<string> ExportToExcelAsync(string filePath, long companyId, long financialYearId, long fromDate, long toDate);
        Task<string> ExportToCsvAsync(string filePath, long companyId, long financialYearId, long fromDate, long toDate);
    }
}
