/*
 * ImportAsync takes a file path, three length settings, a company, a year and a user;
 * BuildReportMessage turns the returned ImportResult into text.
 */
using System.Threading.Tasks;

namespace Lantavia.Business.Services.UI
{
    public interface IExcelHesabImportService
    {
        Task<ImportResult> ImportAsync(string filePath, int kolLength, int moeinLength, int tafsiliLength, int companyId, int financialYearId, string userName);
        string BuildReportMessage(ImportResult result);
    }
}
