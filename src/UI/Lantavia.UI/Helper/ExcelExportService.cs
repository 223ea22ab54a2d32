/*
 * Exports the journal-entry lines (SanadItem) of one company and financial year within a Unix-time
 * date range to an Excel workbook or a CSV file. Each public export first loads the lines with
 * FetchSanadItemsAsync and throws if none are found. It then runs ValidateSanadItems and, if that
 * passes, rewrites the target file name with the range's end date before writing. The Excel path
 * also refuses more than 1000 lines; ValidateSanadItemsForExportAsync runs the same checks but
 * returns the errors instead of throwing. Every writer resolves each line's Kol and Moein accounts
 * by climbing the ParentAccount chain with FindAncestorByLevel.
 */
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;

namespace Lantavia.UI.ViewModels.Reports.Dafater
{
    public class ExcelExportService : IExcelExportService
    {
        /// <summary>
        /// Source of the SanadItems query; it is set once in the constructor and only read
        /// afterwards.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        public ExcelExportService(IUnitOfWork unitOfWork)
        {
            // A null unit of work is rejected here, so the later queries can dereference it
            // without checking.
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        /// <summary>
        /// The nine column titles, in the same order as the Excel cells 1 to 9 written by
        /// GenerateExcelFileAsync; the CSV writers repeat the same titles inline.
        /// </summary>
        private static readonly string[] ExportHeaders =
        {
            "ردیف", "تاریخ", "کد حساب کل", "عنوان حساب کل",
            "کد حساب معین", "عنوان حساب معین", "شرح",
            "مبلغ بدهکار (ریال)", "مبلغ بستانکار (ریال)"
        };

        /// <summary>
        /// The steps run in a fixed order: check the path, fetch, reject an empty result, reject
        /// more than 1000 lines, validate, build the dated file name, then write. Nothing touches
        /// the disk unless every check passes. The returned path is the one actually written, which
        /// differs from filePath.
        /// </summary>
        public async Task<string> ExportToExcelAsync(string filePath, long companyId, long financialYearId, long fromDate, long toDate)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("مسیر فایل نمی‌تواند خالی باشد.", nameof(filePath));

            // جمع‌آوری داده‌ها
            var lines = await FetchSanadItemsAsync(companyId, financialYearId, fromDate, toDate);

            if (!lines.Any())
                throw new InvalidOperationException("هیچ داده‌ای برای بازه تاریخی انتخاب‌شده یافت نشد.");

            // Exactly 1000 lines still passes; 1001 throws and points the user to CSV, which has
            // no such cap.
            if (lines.Count > 1000)
                throw new InvalidOperationException("تعداد رکوردها بیش از 1000 است. لطفاً از فرمت CSV استفاده کنید.");

            // اعتبارسنجی داده‌ها
            var validationResult = ValidateSanadItems(lines, fromDate, toDate);
            if (!validationResult.IsValid)
            {
                var errorList = string.Join(Environment.NewLine, validationResult.Errors.Take(10));
                // Only the first ten errors are listed. With 13 errors the message holds errors
                // one to ten and then a tail saying 3 more remain.
                var message = validationResult.Errors.Count > 10
                    ? $"{errorList}{Environment.NewLine}... و {validationResult.Errors.Count - 10} خطا دیگر"
                    : errorList;
                throw new InvalidOperationException("خطاهای اعتبارسنجی در خروجی اکسل:\n" + message);
            }
            // The suffix comes from toDate, not from the latest date actually found in the data.
            var finalPath = GenerateFileNameWithEndDate(filePath, toDate);

            // تولید فایل اکسل
            await GenerateExcelFileAsync(finalPath, lines);

            return finalPath;
        }

        /// <summary>
        /// Runs the same fetch, empty check, 1000-line cap and validation as ExportToExcelAsync,
        /// but reports every problem as a failed result instead of throwing. This lets a caller
        /// check the data without writing a file.
        /// </summary>
        public async Task<ExportValidationResult> ValidateSanadItemsForExportAsync(long companyId, long financialYearId, long fromDate, long toDate)
        {
            var lines = await FetchSanadItemsAsync(companyId, financialYearId, fromDate, toDate);

            if (!lines.Any())
                return ExportValidationResult.Failure(new List<string> { "هیچ داده‌ای برای بازه تاریخی انتخاب‌شده یافت نشد." });

            if (lines.Count > 1000)
                return ExportValidationResult.Failure(new List<string> { "تعداد رکوردها بیش از 1000 است." });

            return ValidateSanadItems(lines, fromDate, toDate);
        }

        private async Task<List<SanadItem>> FetchSanadItemsAsync(long companyId, long financialYearId, long fromDate, long toDate)
        {
            // Loads, without change tracking, each line with its Sanad, its account and three
            // levels of ParentAccount above it, so FindAncestorByLevel can climb in memory. Only
            // accounts with CanPost are included. The ordering by ShomareSanad, then Id, fixes the
            // order of the documents and of the lines within each one for every writer.
            return await _unitOfWork.SanadItems.Query(false)
                .AsNoTracking()
                .Include(r => r.Sanad)
                .Include(r => r.Hesab)
                    .ThenInclude(h => h.ParentAccount)
                        .ThenInclude(p => p.ParentAccount)
                            .ThenInclude(pp => pp.ParentAccount)
                .Where(r => r.Sanad.CompanyId == companyId &&
                            r.Sanad.FinancialYearId == financialYearId &&
                            r.Sanad.TarikhSanadUnix >= fromDate &&
                            r.Sanad.TarikhSanadUnix <= toDate &&
                            r.Hesab.CanPost)
                .OrderBy(r => r.Sanad.ShomareSanad)
                .ThenBy(r => r.Id)
                .ToListAsync();
        }

        /// <summary>
        /// Groups the lines by SanadId and collects every problem, instead of stopping at the first
        /// one, so the error text can list them all. The result is a success only when the list
        /// stays empty.
        /// </summary>
        private ExportValidationResult ValidateSanadItems(List<SanadItem> lines, long fromDate, long toDate)
        {
            var errors = new List<string>();

            // LINQ GroupBy keeps the order in which keys first appear, so the groups follow the
            // query's ShomareSanad ordering.
            var grouped = lines.GroupBy(r => r.SanadId).ToList();

            foreach (var group in grouped)
            {
                var sanad = group.First().Sanad;
                if (sanad == null)
                {
                    errors.Add($"سند با SanadId={group.Key} وجود ندارد.");
                    // Without its Sanad, a group has no number to report, so its lines are not
                    // checked further.
                    continue;
                }

                if (sanad.TarikhSanadUnix < fromDate || sanad.TarikhSanadUnix > toDate)
                {
                    errors.Add($"سند {sanad.ShomareSanad}: " +
                               $"تاریخ خارج از بازه است.");
                }

                decimal totalDebit = 0, totalCredit = 0;

                foreach (var r in group)
                {
                    if (r.Hesab == null)
                    {
                        errors.Add($"سند {sanad.ShomareSanad}: حساب یافت نشد.");
                        // A line without an account is skipped, so its amounts are not added to
                        // the document totals.
                        continue;
                    }

                    if (r.Hesab.Level != HesabLevel.Moein &&
                        r.Hesab.Level != HesabLevel.Tafsili)
                    {
                        errors.Add($"سند {sanad.ShomareSanad}: سطح حساب '{r.Hesab.Level}' مجاز نیست.");
                    }

                    var kol = FindAncestorByLevel(r.Hesab, HesabLevel.Kol);
                    // A Moein line is its own Moein; a Tafsili line takes its nearest Moein
                    // ancestor.
                    var moein = r.Hesab.Level == HesabLevel.Moein ? r.Hesab : FindAncestorByLevel(r.Hesab, HesabLevel.Moein);

                    if (kol == null) errors.Add($"سند {sanad.ShomareSanad}: حساب کل یافت نشد.");
                    if (moein == null) errors.Add($"سند {sanad.ShomareSanad}: حساب معین یافت نشد.");

                    // The line's own description wins, and the document description is used only
                    // when it is null. The same fallback is applied by the writers.
                    var sharh = r.SharhRadif ?? sanad.SharhSanad;
                    if (!string.IsNullOrEmpty(sharh) && sharh.Length > 255)
                        errors.Add($"سند {sanad.ShomareSanad}: شرح بیش از 255 کاراکتر است.");

                    var debit = r.MablaghBedehkar;
                    var credit = r.MablaghBestankar;

                    // Each line must carry exactly one positive amount: a negative amount, two
                    // filled amounts and two zero amounts are each reported separately.
                    if (debit < 0 || credit < 0)
                        errors.Add($"سند {sanad.ShomareSanad}: مبلغ منفی مجاز نیست.");

                    if (debit > 0 && credit > 0)
                        errors.Add($"سند {sanad.ShomareSanad}: هر دو مبلغ پر شده‌اند.");

                    if (debit == 0 && credit == 0)
                        errors.Add($"سند {sanad.ShomareSanad}: هیچ مبلغی وارد نشده.");

                    totalDebit += debit;
                    totalCredit += credit;
                }

                // Totals must match exactly. Debit 500 on one line and credits 300 and 200 on two
                // others give 500 and 500, which is balanced; dropping the 200 would report an
                // imbalance.
                if (totalDebit != totalCredit)
                    errors.Add($"سند {sanad.ShomareSanad}: سند متوازن نیست.");
            }

            return errors.Any() ? ExportValidationResult.Failure(errors) : ExportValidationResult.Success();
        }

        private async Task GenerateExcelFileAsync(string filePath, List<SanadItem> lines)
        {
            // Building and saving the workbook runs on a thread-pool thread, so the caller's
            // thread is not held while ClosedXML works.
            await Task.Run(() =>
            {
                using var workbook = new XLWorkbook();
                var worksheet = workbook.Worksheets.Add("گزارش دفاتر تجاری");

                // ایجاد هدر
                for (int i = 0; i < ExportHeaders.Length; i++)
                {
                    worksheet.Cell(1, i + 1).Value = ExportHeaders[i];
                }

                // گروه‌بندی بر اساس سند
                var grouped = lines.GroupBy(r => r.SanadId).ToList();

                // Row 1 holds the headers, so data starts on row 2.
                int rowIndex = 2;
                // This counts documents, not lines: every line of one Sanad gets the same number,
                // and it rises by one per group.
                int documentNumber = 1;

                foreach (var group in grouped)
                {
                    var firstRow = group.First();
                    var sanad = firstRow.Sanad;

                    // This dereferences Sanad and, below, Hesab without null checks; validation
                    // has already failed the export if either was missing.
                    string eventDate = DateConverter.ConvertUnixToPersianDate(sanad.TarikhSanadUnix);

                    foreach (var r in group)
                    {
                        var kol = FindAncestorByLevel(r.Hesab, HesabLevel.Kol);
                        var moein = r.Hesab.Level == HesabLevel.Moein
                            ? r.Hesab
                            : FindAncestorByLevel(r.Hesab, HesabLevel.Moein);

                        // پر کردن سلول‌ها
                        worksheet.Cell(rowIndex, 1).Value = documentNumber; // ردیف
                        worksheet.Cell(rowIndex, 2).Value = eventDate; // تاریخ
                        worksheet.Cell(rowIndex, 3).Value = kol != null ? kol.Code : string.Empty; // کد حساب کل
                        worksheet.Cell(rowIndex, 4).Value = kol != null ? kol.Title : string.Empty; // عنوان حساب کل
                        worksheet.Cell(rowIndex, 5).Value = moein != null ? moein.Code : string.Empty; // کد حساب معین
                        worksheet.Cell(rowIndex, 6).Value = moein != null ? moein.Title : string.Empty; // عنوان حساب معین
                        worksheet.Cell(rowIndex, 7).Value = r.SharhRadif ?? sanad?.SharhSanad ?? string.Empty; // شرح
                        // Amounts are turned into text with the current culture before being
                        // placed in the cell, and a zero amount leaves the cell empty.
                        worksheet.Cell(rowIndex, 8).Value = r.MablaghBedehkar > 0 ? r.MablaghBedehkar.ToString() : string.Empty; // بدهکار
                        worksheet.Cell(rowIndex, 9).Value = r.MablaghBestankar > 0 ? r.MablaghBestankar.ToString() : string.Empty; // بستانکار

                        rowIndex++;
                    }

                    documentNumber++;
                }

                // تنظیم عرض ستون‌ها
                worksheet.Columns().AdjustToContents();

                // The file is saved only after all rows are filled and the columns have been
                // resized to their contents.
                workbook.SaveAs(filePath);
            });
        }

        /// <summary>
        /// Walks upward from the given account, the account itself included, and returns the first
        /// one at the target level. For a Tafsili line whose parent is Moein and grandparent is
        /// Kol, a search for Kol succeeds two steps up. It returns null when the chain ends first
        /// or the start is null.
        /// </summary>
        private static Hesab FindAncestorByLevel(Hesab hesab, HesabLevel targetLevel)
        {
            var current = hesab;
            while (current != null)
            {
                if (current.Level == targetLevel)
                    return current;
                current = current.ParentAccount;
            }
            return null;
        }

        /// <summary>
        /// Follows the Excel flow with the same validation, but has no 1000-line cap. The writing
        /// is delegated to the private overload with the same name, which is chosen by its (string,
        /// List) parameters.
        /// </summary>
        public async Task<string> ExportToCsvAsync(
            string filePath,
            long companyId,
            long financialYearId,
            long fromDate,
            long toDate)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("مسیر فایل نمی‌تواند خالی باشد.", nameof(filePath));

            var lines = await FetchSanadItemsAsync(companyId, financialYearId, fromDate, toDate);
            if (!lines.Any())
                throw new InvalidOperationException("هیچ داده‌ای برای بازه تاریخی انتخاب‌شده یافت نشد.");

            var validationResult = ValidateSanadItems(lines, fromDate, toDate);
            if (!validationResult.IsValid)
            {
                var errorList = string.Join(
                    Environment.NewLine,
                    validationResult.Errors.Take(10));

                var message =
                    validationResult.Errors.Count > 10
                        ? $"{errorList}{Environment.NewLine}... و {validationResult.Errors.Count - 10} خطا دیگر"
                        : errorList;

                throw new InvalidOperationException(
                    "خطاهای اعتبارسنجی در خروجی CSV:\n" + message);
            }

            var finalPath = GenerateFileNameWithEndDate(filePath, toDate);

            // Resolves to the private comma-separated writer, not back to this method.
            await ExportToCsvAsync(finalPath, lines);

            return finalPath;
        }

        /// <summary>
        /// Builds semicolon-separated text in memory. The first column is the document's
        /// ShomareSanad, not a running number. The description is always the document's SharhSanad
        /// wrapped in double quotes, and both amounts are always printed with the invariant
        /// culture, including zeros.
        /// </summary>
        public static string GenerateCsvContent02(
       IEnumerable<SanadItem> lines,
       string[] headers)
        {
            var sb = new StringBuilder();

            // هدر با جداکننده ;
            sb.AppendLine(string.Join(";", headers));

            foreach (var row in lines)
            {
                var fullHesab = row.Hesab;
                var kol = FindAncestorByLevel(fullHesab, HesabLevel.Kol);
                var moeen = FindAncestorByLevel(fullHesab, HesabLevel.Moein);
                var sanad = row.Sanad;

                string eventDate = DateConverter.ConvertUnixToPersianDate(sanad.TarikhSanadUnix);

                var values = string.Join(";", new[]
                {
            sanad.ShomareSanad,
            eventDate,
            kol?.Code ?? "",
            kol?.Title ?? "",
            moeen?.Code ?? "",
            moeen?.Title ?? "",
            "\"" + sanad.SharhSanad + "\"",
            row.MablaghBedehkar
                .ToString(CultureInfo.InvariantCulture),
            row.MablaghBestankar
                .ToString(CultureInfo.InvariantCulture)
        });

                sb.AppendLine(values);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Semicolon-separated writer with no escaping. It cuts descriptions to 255 characters,
        /// leaves zero amounts blank, formats amounts with the current culture, and writes UTF-8
        /// through Encoding.UTF8.
        /// </summary>
        private async Task ExportToCsvForSemiColumnAsync(
               string filePath,
               List<SanadItem> lines)
        {
            await Task.Run(() =>
            {
                var sb = new StringBuilder();

                // هدر با جداکننده سمی‌کالمن
                sb.AppendLine(string.Join(";", new[]
                {
            "ردیف", "تاریخ", "کد حساب کل", "عنوان حساب کل",
            "کد حساب معین", "عنوان حساب معین", "شرح",
            "مبلغ بدهکار (ریال)", "مبلغ بستانکار (ریال)"
        }));

                int documentNumber = 1;

                foreach (var group in lines.GroupBy(r => r.SanadId))
                {
                    var sanad = group.First().Sanad;
                    string eventDate = DateConverter.ConvertUnixToPersianDate(sanad.TarikhSanadUnix);

                    foreach (var r in group)
                    {
                        var kol = FindAncestorByLevel(r.Hesab, HesabLevel.Kol);
                        var moein = r.Hesab.Level == HesabLevel.Moein
                            ? r.Hesab
                            : FindAncestorByLevel(r.Hesab, HesabLevel.Moein);

                        var sharh = r.SharhRadif ?? sanad?.SharhSanad ?? string.Empty;
                        if (sharh.Length > 255)
                            sharh = sharh.Substring(0, 255);

                        sb.AppendLine(string.Join(";", new[]
                        {
                    documentNumber.ToString(),
                    eventDate,
                    kol?.Code ?? "",
                    kol?.Title ?? "",
                    moein?.Code ?? "",
                    moein?.Title ?? "",
                    sharh,
                    r.MablaghBedehkar > 0 ? r.MablaghBedehkar.ToString() : string.Empty,
                    r.MablaghBestankar > 0 ? r.MablaghBestankar.ToString() : string.Empty
                }));
                    }

                    documentNumber++;
                }

                // چون سمی‌کالمن است، UTF-8 کافی است
                File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
            });
        }

        /// <summary>
        /// Semicolon-separated writer that escapes titles and descriptions with EscapeCsv. It
        /// writes both amounts with the "0" format (no group separators, no decimals, zero printed
        /// as 0) and saves UTF-8 without a byte-order mark.
        /// </summary>
        private async Task ExportToCsvForImportAsync(
        string filePath,
        List<SanadItem> lines)
        {
            await Task.Run(() =>
            {
                var sb = new StringBuilder();

                // هدر با جداکننده سمی‌کالمن
                sb.AppendLine(string.Join(";", new[]
                {
            "ردیف", "تاریخ", "کد حساب کل", "عنوان حساب کل",
            "کد حساب معین", "عنوان حساب معین", "شرح",
            "مبلغ بدهکار (ریال)", "مبلغ بستانکار (ریال)"
        }));

                int documentNumber = 1;

                foreach (var group in lines.GroupBy(r => r.SanadId))
                {
                    var sanad = group.First().Sanad;
                    string eventDate = DateConverter.ConvertUnixToPersianDate(sanad.TarikhSanadUnix);

                    foreach (var r in group)
                    {
                        var kol = FindAncestorByLevel(r.Hesab, HesabLevel.Kol);
                        var moein = r.Hesab.Level == HesabLevel.Moein
                            ? r.Hesab
                            : FindAncestorByLevel(r.Hesab, HesabLevel.Moein);

                        var sharh = r.SharhRadif ?? sanad?.SharhSanad ?? string.Empty;

                        // Truncation happens before escaping, so an escaped field can exceed 255
                        // characters once quotes are added.
                        if (sharh.Length > 255)
                            sharh = sharh.Substring(0, 255);

                        // Escape برای ستون‌های متنی
                        string kolTitle = EscapeCsv(kol?.Title ?? "");
                        string moeinTitle = EscapeCsv(moein?.Title ?? "");
                        string sharhEscaped = EscapeCsv(sharh);

                        sb.AppendLine(string.Join(";", new[]
                        {
                    documentNumber.ToString(),
                    eventDate,
                    kol?.Code ?? "",
                    kolTitle,
                    moein?.Code ?? "",
                    moeinTitle,
                    sharhEscaped,
                    // عدد خام بدون جداکننده هزارگان
                    r.MablaghBedehkar.ToString("0", CultureInfo.InvariantCulture),
                    r.MablaghBestankar.ToString("0", CultureInfo.InvariantCulture)
                }));
                    }

                    documentNumber++;
                }

                // UTF-8 without BOM
                File.WriteAllText(
                    filePath,
                    sb.ToString(),
                    new UTF8Encoding(false));
            });
        }

        /// <summary>
        /// Comma-separated writer used by ExportToCsvAsync. Every text field, codes and date
        /// included, goes through EscapeCsv, and amounts use the invariant culture so a comma never
        /// appears as a decimal separator. The whole text is built in memory and written in one
        /// call.
        /// </summary>
        private async Task ExportToCsvAsync(string filePath, List<SanadItem> lines)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Join(",", new[]
            {
        "ردیف", "تاریخ", "کد حساب کل", "عنوان حساب کل",
        "کد حساب معین", "عنوان حساب معین", "شرح",
        "مبلغ بدهکار (ریال)", "مبلغ بستانکار (ریال)"
    }));

            int documentNumber = 1;

            // گروه‌بندی بر اساس سند برای ردیف
            var grouped = lines.GroupBy(r => r.SanadId).ToList();

            // Numbering and grouping match the Excel sheet, so row numbers agree between the two
            // formats.
            foreach (var group in grouped)
            {
                var sanad = group.First().Sanad;
                string eventDate = DateConverter.ConvertUnixToPersianDate(sanad.TarikhSanadUnix);

                foreach (var r in group)
                {
                    var kol = FindAncestorByLevel(r.Hesab, HesabLevel.Kol);
                    var moein = r.Hesab.Level == HesabLevel.Moein
                        ? r.Hesab
                        : FindAncestorByLevel(r.Hesab, HesabLevel.Moein);

                    // محدود کردن شرح به 255 کاراکتر
                    string sharh = r.SharhRadif ?? sanad.SharhSanad ?? string.Empty;
                    // Validation has already rejected longer descriptions; the cut keeps the
                    // column bounded regardless.
                    if (sharh.Length > 255) sharh = sharh.Substring(0, 255);

                    sb.AppendLine(string.Join(",", new[]
                    {
                documentNumber.ToString(),              // ردیف
                EscapeCsv(eventDate),                   // تاریخ
                EscapeCsv(kol?.Code),                   // کد حساب کل
                EscapeCsv(kol?.Title),                  // عنوان حساب کل
                EscapeCsv(moein?.Code),                 // کد حساب معین
                EscapeCsv(moein?.Title),                // عنوان حساب معین
                EscapeCsv(sharh),                        // شرح
                r.MablaghBedehkar > 0 ? r.MablaghBedehkar.ToString(CultureInfo.InvariantCulture) : string.Empty,
                r.MablaghBestankar > 0 ? r.MablaghBestankar.ToString(CultureInfo.InvariantCulture) : string.Empty
            }));
                }

                documentNumber++; // افزایش ردیف سند
            }

            // File.WriteAllText with Encoding.UTF8 writes a byte-order mark ahead of the text.
            File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Comma-separated writer like ExportToCsvAsync, except that codes and the date are not
        /// escaped and the file is written with an explicit UTF-8 byte-order mark on a thread-pool
        /// thread.
        /// </summary>
        private async Task ExportToCsvAsync1(string filePath, List<SanadItem> lines)
        {

            await Task.Run(() =>
            {
                var sb = new StringBuilder();

                // Header
                sb.AppendLine(string.Join(",", new[]
                {
                    "ردیف", "تاریخ", "کد حساب کل", "عنوان حساب کل", "کد حساب معین", "عنوان حساب معین", "شرح",
                    "مبلغ بدهکار (ریال)", "مبلغ بستانکار (ریال)"
                }));

                int documentNumber = 1;

                var grouped = lines.GroupBy(r => r.SanadId).ToList();

                foreach (var group in grouped)
                {
                    var sanad = group.First().Sanad;
                    string eventDate = DateConverter.ConvertUnixToPersianDate(sanad.TarikhSanadUnix);

                    foreach (var r in group)
                    {
                        var kol = FindAncestorByLevel(r.Hesab, HesabLevel.Kol);
                        var moein = r.Hesab.Level == HesabLevel.Moein ? r.Hesab : FindAncestorByLevel(r.Hesab, HesabLevel.Moein);

                        // محدود کردن شرح به 255 کاراکتر
                        string sharh = r.SharhRadif ?? sanad.SharhSanad ?? string.Empty;
                        if (sharh.Length > 255) sharh = sharh.Substring(0, 255);

                        // تبدیل به فرمت CSV امن
                        sharh = EscapeCsv(sharh);

                        sb.AppendLine(string.Join(",", new[]
                        {
                            documentNumber.ToString(),
                            eventDate,
                            kol?.Code ?? string.Empty,
                            EscapeCsv(kol?.Title),
                            moein?.Code ?? string.Empty,
                            EscapeCsv(moein?.Title),
                            sharh,
                            r.MablaghBedehkar > 0 ? r.MablaghBedehkar.ToString(CultureInfo.InvariantCulture) : "",
                            r.MablaghBestankar > 0 ? r.MablaghBestankar.ToString(CultureInfo.InvariantCulture) : ""
                        }));
                    }

                    documentNumber++;
                }

                // 💡 UTF8Encoding(true) -> کاراکترهای فارسی درست باز می‌شوند
                File.WriteAllText(filePath, sb.ToString(), new UTF8Encoding(true));
            });
        }

        /// <summary>
        /// Returns an empty string for null or empty input. It quotes a value only when it holds a
        /// comma, a double quote, CR or LF, and doubles any inner quotes. Semicolons do not trigger
        /// quoting.
        /// </summary>
        private static string EscapeCsv(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            // اگر شامل جداکننده، کوتیشن یا خط جدید باشد، داخل quotation بگذاریم
            if (input.Contains(",") || input.Contains("\"") || input.Contains("\n") || input.Contains("\r"))
            {
                // For example, say "hi" becomes "say ""hi""" after this step and the wrapping on
                // the next line.
                input = input.Replace("\"", "\"\""); // Escape می‌کنیم
                return $"\"{input}\"";
            }

            return input;
        }

        /// <summary>
        /// Inserts _today before the extension in the same folder, so report.csv becomes
        /// report_today.csv. A blank path is returned unchanged.
        /// </summary>
        private static string AppendTodaySuffix(string originalFilePath)
        {
            if (string.IsNullOrWhiteSpace(originalFilePath))
                return originalFilePath;

            // گرفتن مسیر پوشه، نام فایل بدون پسوند و پسوند فایل
            var directory = Path.GetDirectoryName(originalFilePath);
            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(originalFilePath);
            var extension = Path.GetExtension(originalFilePath);

            // ساخت نام جدید
            var newFileName = $"{fileNameWithoutExt}_today{extension}";

            // ترکیب مجدد با مسیر اصلی
            return Path.Combine(directory, newFileName);
        }

        /// <summary>
        /// Keeps the folder and extension and appends _EndDate_ plus the end date to the base name:
        /// report.xlsx becomes report_EndDate_ followed by the date digits, then .xlsx. For a bare
        /// file name the folder part is empty and Path.Combine returns just the new name.
        /// </summary>
        private static string GenerateFileNameWithEndDate(string originalFilePath, long toDateUnix)
        {
            if (string.IsNullOrWhiteSpace(originalFilePath))
                return originalFilePath;

            // گرفتن اجزای مسیر
            var directory = Path.GetDirectoryName(originalFilePath);
            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(originalFilePath);
            var extension = Path.GetExtension(originalFilePath);

            // تبدیل toDate به شمسی
            string persianDate = DateConverter.ConvertUnixToPersianDate(toDateUnix);
            // The slashes of the converted date are removed so they are not read as folder
            // separators in the file name.
            string persianDateClean = persianDate.Replace("/", ""); // حذف / برای نام فایل

            // ساخت نام جدید
            string newFileName = $"{fileNameWithoutExt}_EndDate_{persianDateClean}{extension}";

            // ترکیب با مسیر پوشه اصلی
            return Path.Combine(directory, newFileName);
        }

    }
}
