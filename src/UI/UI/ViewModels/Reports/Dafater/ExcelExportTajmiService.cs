/*
 * Builds a monthly summary Excel report: each class fetches summary sanads for a company,
 * financial year and date range from its summary service, rejects a blank path or an empty result,
 * then writes the sanads to a single ClosedXML worksheet on a thread-pool thread and returns the
 * path it was given. Each sanad becomes one row per item, with sanads taken in date order and
 * numbered in column 1. The two classes differ in the summary-service interface they take and in
 * which amount properties fill the debit and credit columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Models.UI;
using Lantavia.Business.Services.UI;
using Lantavia.UI.Helper;

namespace Lantavia.UI.ViewModels.Reports.Dafater
{
    /// <summary>
    /// Exports using the net debit and credit amounts of each item.
    /// </summary>
    public class ExcelExportTajmiService : IExcelExportTajmiService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly ISanadSummaryService _sanadSummaryService;

        public ExcelExportTajmiService(IUnitOfWork unitOfWork, ISanadSummaryService sanadSummaryService)
        {
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _sanadSummaryService = sanadSummaryService;
        }

        public async Task<string> ExportToExcelTajmiAsync(string filePath, int companyId, int financialYearId, long fromDate, long toDate)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("مسیر فایل نمی‌تواند خالی باشد.", nameof(filePath));

            // The returned sanads are passed on as List<SanadSummaryDto>, so the service must hand
            // back that type.
            var sanads = await _sanadSummaryService.BuildSummarySanadsAsync(companyId, financialYearId, fromDate, toDate);

            if (!sanads.Any())
                throw new InvalidOperationException("هیچ داده‌ای برای بازه تاریخی انتخاب‌شده یافت نشد.");

            await GenerateExcelFileAsync(filePath, sanads);
            return filePath;
        }

        private async Task GenerateExcelFileAsync(string filePath, List<SanadSummaryDto> sanads)
        {
            // Building and saving the workbook is synchronous, so it runs inside Task.Run;
            // exceptions thrown by SaveAs surface when this task is awaited.
            await Task.Run(() =>
            {
                using var workbook = new XLWorkbook();
                var ws = workbook.Worksheets.Add("گزارش تجمیعی ماهیانه");

                // Row 1 holds the headers: header i goes to column i + 1, so the nine headers line
                // up with the nine columns written per item below.
                for (int i = 0; i < ExportHeaders.Length; i++)
                    ws.Cell(1, i + 1).Value = ExportHeaders[i];

                // rowIndex advances once per item and globalRadif once per sanad. For example, a
                // sanad with 3 items followed by one with 2 fills rows 2–4 with number 1 and rows
                // 5–6 with number 2. A sanad with no items writes no rows but still consumes a
                // number.
                int rowIndex = 2;
                int globalRadif = 1;

                // Sanads sharing the same timestamp keep the order the service returned them in,
                // because OrderBy is stable.
                foreach (var s in sanads.OrderBy(s => s.TarikhSanadUnix))
                {
                    // The date is converted once per sanad and reused on all of that sanad's item
                    // rows.
                    string tarikhStr = DateConverter.ConvertUnixToPersianDate(s.TarikhSanadUnix);
                    string sharhSanad = s.SharhSanad;

                    foreach (var item in s.SanadItems)
                    {
                        ws.Cell(rowIndex, 1).Value = globalRadif;
                        ws.Cell(rowIndex, 2).Value = tarikhStr;
                        ws.Cell(rowIndex, 3).Value = item.KolHesabCode;
                        ws.Cell(rowIndex, 4).Value = item.KolHesabTitle;
                        // The columns under the fifth and sixth headers are always written as
                        // empty strings.
                        ws.Cell(rowIndex, 5).Value = string.Empty;
                        ws.Cell(rowIndex, 6).Value = string.Empty;
                        ws.Cell(rowIndex, 7).Value = item.SharhRadif;
                        // A zero or negative amount leaves the cell blank. A positive amount is
                        // written through ToString, so the cell holds text rather than a number.
                        ws.Cell(rowIndex, 8).Value = item.JamBedehkarNet > 0 ? item.JamBedehkarNet.ToString() : string.Empty;
                        ws.Cell(rowIndex, 9).Value = item.JamBestankarNet > 0 ? item.JamBestankarNet.ToString() : string.Empty;
                        rowIndex++;
                    }
                    globalRadif++;
                }

                // Runs after every row is written, so the column widths take all the data into
                // account.
                ws.Columns().AdjustToContents();
                workbook.SaveAs(filePath);
            });
        }

        /// <summary>
        /// The order of these headers fixes the meaning of column numbers 1–9 used in the row loop.
        /// </summary>
        private static readonly string[] ExportHeaders =
        {
            "ردیف","تاریخ","کد حساب کل","عنوان حساب کل","کد حساب معین","عنوان حساب معین","شرح","مبلغ بدهکار (ریال)","مبلغ بستانکار (ریال)"
        };
    }

    /// <summary>
    /// Same flow as ExcelExportTajmiService, but it takes ISanadSummaryServiceNew and reads the
    /// plain JamBedehkar/JamBestankar amounts instead of the Net ones.
    /// </summary>
    public class ExcelExportTajmiServiceNew : IExcelExportTajmiServiceNew
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly ISanadSummaryServiceNew _sanadSummaryService;

        public ExcelExportTajmiServiceNew(IUnitOfWork unitOfWork, ISanadSummaryServiceNew sanadSummaryService)
        {
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _sanadSummaryService = sanadSummaryService;
        }

        public async Task<string> ExportToExcelTajmiAsync(string filePath, int companyId, int financialYearId, long fromDate, long toDate)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("مسیر فایل نمی‌تواند خالی باشد.", nameof(filePath));

            var sanads = await _sanadSummaryService.BuildSummarySanadsAsync(companyId, financialYearId, fromDate, toDate);

            if (!sanads.Any())
                throw new InvalidOperationException("هیچ داده‌ای برای بازه تاریخی انتخاب‌شده یافت نشد.");

            await GenerateExcelFileAsync(filePath, sanads);
            return filePath;
        }

        private async Task GenerateExcelFileAsync(string filePath, List<SanadSummaryDto> sanads)
        {
            await Task.Run(() =>
            {
                using var workbook = new XLWorkbook();
                var ws = workbook.Worksheets.Add("گزارش تجمیعی ماهیانه");

                for (int i = 0; i < ExportHeaders.Length; i++)
                    ws.Cell(1, i + 1).Value = ExportHeaders[i];

                int rowIndex = 2;
                int globalRadif = 1;

                // The sort, the shared per-sanad number and the per-item rows work exactly as in
                // the first class.
                foreach (var s in sanads.OrderBy(s => s.TarikhSanadUnix))
                {
                    string tarikhStr = DateConverter.ConvertUnixToPersianDate(s.TarikhSanadUnix);
                    string sharhSanad = s.SharhSanad;

                    foreach (var item in s.SanadItems)
                    {
                        ws.Cell(rowIndex, 1).Value = globalRadif;
                        ws.Cell(rowIndex, 2).Value = tarikhStr;
                        ws.Cell(rowIndex, 3).Value = item.KolHesabCode;
                        ws.Cell(rowIndex, 4).Value = item.KolHesabTitle;
                        ws.Cell(rowIndex, 5).Value = string.Empty;
                        ws.Cell(rowIndex, 6).Value = string.Empty;
                        ws.Cell(rowIndex, 7).Value = item.SharhRadif;
                        // Uses JamBedehkar and JamBestankar, where the first class uses the Net
                        // properties. Positive values are written as text and other values leave
                        // the cell blank.
                        ws.Cell(rowIndex, 8).Value = item.JamBedehkar > 0 ? item.JamBedehkar.ToString() : string.Empty;
                        ws.Cell(rowIndex, 9).Value = item.JamBestankar > 0 ? item.JamBestankar.ToString() : string.Empty;
                        rowIndex++;
                    }
                    globalRadif++;
                }

                ws.Columns().AdjustToContents();
                workbook.SaveAs(filePath);
            });
        }

        private static readonly string[] ExportHeaders =
        {
            "ردیف","تاریخ","کد حساب کل","عنوان حساب کل","کد حساب معین","عنوان حساب معین","شرح","مبلغ بدهکار (ریال)","مبلغ بستانکار (ریال)"
        };
    }
}
