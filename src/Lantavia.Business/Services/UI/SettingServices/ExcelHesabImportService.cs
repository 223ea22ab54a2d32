/*
 * Imports a chart of accounts from the first sheet of an Excel workbook, where each row after the
 * header gives a code and a title. The length of the code decides whether it is a Kol, Moein or
 * Tafsili account, and its prefix names the parent account. That parent must already be found in
 * the database for the same company and financial year. Rows are saved one at a time through the
 * Hesab service, and skipped or failed codes are gathered in an ImportResult that
 * BuildReportMessage turns into a text report. Read failures are shown in a message box rather
 * than thrown.
 */
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper.Excel;

namespace Lantavia.Business.Services.UI
{
    public class ExcelHesabImportService : IExcelHesabImportService
    {
        private readonly IHesabService _hesabService;
        private readonly IUnitOfWork _unitOfWork;

        public ExcelHesabImportService(IHesabService hesabService, IUnitOfWork unitOfWork)
        {
            _hesabService = hesabService;
            _unitOfWork = unitOfWork;
        }

        public async Task<ImportResult> ImportAsync(
            string filePath,
            int kolLength,
            int moeinLength,
            int tafsiliLength,
            int companyId,
            int financialYearId,
            string userName)
        {
            ImportResult result = new();
            HashSet<string> seenCodes = new();

            // The lengths are cumulative because a child code repeats its parent's digits. With
            // segment lengths 1, 2 and 3, full codes are 1, 3 and 6 characters long.
            int moeinTotalLength = kolLength + moeinLength;
            int tafsiliTotalLength = kolLength + moeinLength + tafsiliLength;

            // This runs before the try, so anything it throws reaches the caller instead of the
            // message box.
            ReadExcelService.ValidateExcelFileFormat(filePath, true);
            try
            {

            using XLWorkbook workbook = new(filePath);
            IXLWorksheet sheet = workbook.Worksheet(1);

            // Skip(1) drops the header row. Column 1 holds the code and column 2 the title.
            IEnumerable<IXLRangeRow> rows = sheet
                .RangeUsed()
                .RowsUsed()
                .Skip(1);

            foreach (IXLRangeRow row in rows)
            {
                string codeRaw = row.Cell(1).GetString().Trim();
                string title = row.Cell(2).GetString().Trim();

                if (string.IsNullOrWhiteSpace(codeRaw) ||
                    string.IsNullOrWhiteSpace(title))
                    continue;

                string code = NormalizeCode(codeRaw);

                // Duplicates are compared after normalization and dropped without a report. The
                // first occurrence claims the code even if it later fails.
                if (!seenCodes.Add(code))
                    continue;

                HesabLevel? level = DetectLevel(code, kolLength, moeinTotalLength, tafsiliTotalLength);

                if (level == null)
                {
                    result.InvalidCodes.Add(code);
                    continue;
                }

                string? parentCode = GetParentCode(code, kolLength, moeinTotalLength, tafsiliTotalLength);

                Hesab? parent = null;

                // Kol codes have no parent. The lookup runs per row, so a parent listed below its
                // child in the sheet has not been added yet, and the child lands in
                // MissingParents.
                if (!string.IsNullOrEmpty(parentCode))
                {
                    parent = await _unitOfWork.Hesabs
                         .Query()
                         .FirstOrDefaultAsync(x =>
                         x.Code == parentCode &&
                         x.CompanyId == companyId &&
                         x.FinancialYearId == financialYearId);

                    if (parent == null)
                    {
                        result.MissingParents.Add(code);
                        continue;
                    }
                }

                // Only Tafsili accounts accept postings, and ParentId stays null for Kol accounts.
                Hesab hesab = new()
                {
                    Code = code,
                    Title = title,
                    ParentId = parent?.Id,
                    Level = level.Value,
                    CompanyId = companyId,
                    FinancialYearId = financialYearId,
                    CanPost = level == HesabLevel.Tafsili,
                    IsActive = true
                };

                // A failed insert is recorded per code, so the remaining rows still import.
                try
                {
                    await _hesabService.AddAsync(hesab, userName);
                    result.InsertedCount++;
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"{code} : {ex.Message}");
                }
            }
            }
            catch (Exception ex)
            {

                // Any read error stops the loop, but the partial result collected so far is still
                // returned.
                string message = "خطا در خواندن اکسل \n" +
                   " فایل اکسل را باز و با پسوند های جدید \n" +
               " .xlsx \n" +
                   " ذخیره و دوباره تست کنید \n\n" + ex.Message;
                MessageBox.Show(message, "خطا در خواندن اکسل");
            }
            return result;
        }

        private string NormalizeCode(string code)
        {
            // For example, "1-01 001" becomes "101001".
            return code
                .Replace("-", "")
                .Replace(",", "")
                .Replace(" ", "")
                .Trim();
        }

        /// <summary>
        /// Receives the cumulative lengths; with 1, 3 and 6, code 101 is Moein. The checks run in
        /// order, so equal lengths resolve to the first match, Kol before Moein before Tafsili.
        /// </summary>
        private HesabLevel? DetectLevel(
            string code,
            int kolLength,
            int moeinLength,
            int tafsiliLength)
        {
            if (code.Length == kolLength)
                return HesabLevel.Kol;

            if (code.Length == moeinLength)
                return HesabLevel.Moein;

            if (code.Length == tafsiliLength)
                return HesabLevel.Tafsili;

            return null;
        }

        /// <summary>
        /// Cuts off the prefix one level up. With totals 1, 3 and 6, 101001 gives 101 and 101 gives
        /// 1, while Kol codes and unmatched lengths give null.
        /// </summary>
        private string? GetParentCode(
            string code,
            int kolLength,
            int moeinTotalLength,
            int tafsiliTotalLength)
        {
            if (code.Length == moeinTotalLength)
                return code.Substring(0, kolLength);

            if (code.Length == tafsiliTotalLength)
                return code.Substring(0, moeinTotalLength);

            return null;
        }

        /// <summary>
        /// Starts with the inserted count. It adds a headed section for missing parents, invalid
        /// codes and errors only when that list has entries.
        /// </summary>
        public string BuildReportMessage(ImportResult result)
        {
            StringBuilder sb = new();

            sb.AppendLine($"تعداد حساب‌های ثبت شده: {result.InsertedCount}");

            if (result.MissingParents.Any())
            {
                sb.AppendLine();
                sb.AppendLine("کدهای زیر به دلیل نبود حساب والد ثبت نشدند:");
                foreach (string code in result.MissingParents)
                    sb.AppendLine(code);
            }

            if (result.InvalidCodes.Any())
            {
                sb.AppendLine();
                sb.AppendLine("کدهای زیر با ساختار کدینگ سازگار نیستند:");
                foreach (string code in result.InvalidCodes)
                    sb.AppendLine(code);
            }

            if (result.Errors.Any())
            {
                sb.AppendLine();
                sb.AppendLine("هشدارها و خطاهای سیستمی:");
                foreach (string err in result.Errors)
                    sb.AppendLine(err);
            }

            return sb.ToString();
        }
    }

    public class ImportResult
    {
        public int InsertedCount { get; set; }

        public List<string> MissingParents { get; set; } = new();
        public List<string> InvalidCodes { get; set; } = new();
        public List<string> Errors { get; set; } = new();
    }
}
