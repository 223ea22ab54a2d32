/*
 * Reads imported spreadsheets with ClosedXML, using the first worksheet: row 1 holds the headers
 * and data starts in row 2. Each of the two read methods hands ReadRows the required and optional
 * header names plus a row builder. ReadRows finds each named column, reads every non-empty row as
 * trimmed formatted text, and collects per-row failures as messages instead of stopping. Progress
 * goes out as a tuple of percent, message, warning and error. File-level problems all surface as
 * ExcelFileException.
 */
using System.Globalization;
using ClosedXML.Excel;
using Lantavia.Core.Models.Excel;
using Lantavia.UI.Helper.CustomExceptions;

namespace Lantavia.UI.Helper.Excel
{
    /// <summary>
    /// خواندن فایل اکسل (ClosedXML): هدرها، بررسی فرمت و خواندن ردیف‌ها بر اساس نگاشت ستون‌ها
    /// </summary>
    public static class ReadExcelService
    {
        /// <summary>
        /// Only these workbook extensions pass; older .xls or .csv files are rejected with a
        /// request to resave as XLSX.
        /// </summary>
        private static readonly string[] SupportedExtensions = { ".xlsx", ".xlsm" };

        /// <summary>
        /// بررسی وجود فایل، پسوند آن و (در صورت نیاز) در دسترس بودن فایل برای نوشتن (باز نبودن در برنامه دیگر)
        /// </summary>
        public static void ValidateExcelFileFormat(string filePath, bool requireWriteAccess)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                throw new ExcelFileException("فایل اکسل پیدا نشد.");

            if (!SupportedExtensions.Contains(Path.GetExtension(filePath).ToLowerInvariant()))
                throw new ExcelFileException("فرمت فایل اکسل پشتیبانی نمی‌شود. لطفاً فایل را با گزینه 'Save As' به صورت XLSX ذخیره کنید و دوباره امتحان کنید.");

            try
            {
                // The stream is opened and disposed at once only as a probe. If another process
                // holds the file in a conflicting mode, the open throws IOException, which is
                // reported as the file being in use.
                using var stream = new FileStream(filePath, FileMode.Open, requireWriteAccess ? FileAccess.ReadWrite : FileAccess.Read, FileShare.Read);
            }
            catch (IOException)
            {
                throw new ExcelFileException("فایل اکسل در برنامه دیگری باز است. لطفاً آن را ببندید و دوباره امتحان کنید.");
            }
            catch (UnauthorizedAccessException)
            {
                throw new ExcelFileException("اجازه دسترسی به فایل اکسل وجود ندارد.");
            }
        }

        public static List<string> GetExcelHeaders(string filePath)
        {
            ValidateExcelFileFormat(filePath, false);
            using var workbook = new XLWorkbook(filePath);
            var worksheet = workbook.Worksheets.FirstOrDefault()
                ?? throw new ExcelFileException("هیچ شیتی در فایل اکسل یافت نشد.");
            // Blank header cells are dropped, so the list can be shorter than the number of used
            // columns.
            return worksheet.Row(1).CellsUsed().Select(c => c.GetString().Trim()).Where(h => h.Length > 0).ToList();
        }

        /// <summary>
        /// Runs the synchronous read on the thread pool so that loading the workbook does not block
        /// the calling thread.
        /// </summary>
        public static Task<List<string>> GetExcelHeadersAsync(string filePath) => Task.Run(() => GetExcelHeaders(filePath));

        public static List<ExcelRowData2col> ReadExcelFile2colWithProgressBar(string filePath, ExcelColumnMapping2col mapping, bool requireWriteAccess = true, IProgress<(int percent, string message, string warning, string error)> progress = null)
        {
            // The date and total-amount headers must exist and the description is optional. A
            // blank amount cell also fails, because ParseAmount returns null and the ?? throws, so
            // that row is recorded as an error.
            return ReadRows(filePath, requireWriteAccess, progress,
                new[] { mapping.TarikhSodorColumn, mapping.MablaghKolColumn },
                new[] { mapping.SharhSanadColumn },
                (cell, row) => new ExcelRowData2col
                {
                    TarikhSodor = Required(cell(mapping.TarikhSodorColumn), "تاریخ صدور"),
                    MablaghKol = ParseAmount(cell(mapping.MablaghKolColumn)) ?? throw new Exception($"مبلغ کل معتبر نیست: {cell(mapping.MablaghKolColumn)}"),
                    SharhSanad = NullIfEmpty(cell(mapping.SharhSanadColumn))
                });
        }

        public static List<ExcelRowDataModel> ReadExcelFileWithProgressBar(string filePath, ExcelColumnMappingModel mapping, bool requireWriteAccess = true, IProgress<(int percent, string message, string warning, string error)> progress = null)
        {
            // The account code, date, document number, debit and credit headers must exist. Unlike
            // the required text fields, a blank debit or credit cell becomes null rather than an
            // error.
            return ReadRows(filePath, requireWriteAccess, progress,
                new[] { mapping.CodeHesabColumn, mapping.TarikhColumn, mapping.ShomareSanadColumn, mapping.BedColumn, mapping.BesColumn },
                new[] { mapping.SharhColumn },
                (cell, row) => new ExcelRowDataModel
                {
                    RowIndex = row,
                    CodeHesab = Required(cell(mapping.CodeHesabColumn), "کد حساب"),
                    Tarikh = Required(cell(mapping.TarikhColumn), "تاریخ"),
                    ShomareSanad = Required(cell(mapping.ShomareSanadColumn), "شماره سند"),
                    Sharh = NullIfEmpty(cell(mapping.SharhColumn)),
                    Bed = ParseAmount(cell(mapping.BedColumn)),
                    Bes = ParseAmount(cell(mapping.BesColumn))
                });
        }

        /// <summary>
        /// خواندن ردیف‌های شیت اول از ردیف 2؛ ستون‌ها با نام هدر ردیف 1 پیدا می‌شوند. خطای هر ردیف گزارش و از آن ردیف گذشته می‌شود.
        /// </summary>
        private static List<T> ReadRows<T>(string filePath, bool requireWriteAccess, IProgress<(int percent, string message, string warning, string error)> progress,
            string[] requiredColumns, string[] optionalColumns, Func<Func<string, string>, int, T> readRow)
        {
            ValidateExcelFileFormat(filePath, requireWriteAccess);

            var data = new List<T>();
            var errors = new List<string>();
            try
            {
                using var workbook = new XLWorkbook(filePath);
                var worksheet = workbook.Worksheets.FirstOrDefault()
                    ?? throw new ExcelFileException("هیچ شیتی در فایل اکسل یافت نشد.");

                var columns = new Dictionary<string, int>();
                // Blank mapping names are skipped and duplicates are looked up once. A missing
                // optional header is simply left out of the map, so its cells read as null.
                foreach (var header in requiredColumns.Concat(optionalColumns).Where(h => !string.IsNullOrWhiteSpace(h)).Distinct())
                {
                    // Matches trimmed text case-sensitively; if a header repeats, the leftmost
                    // matching cell wins.
                    var column = worksheet.Row(1).CellsUsed().FirstOrDefault(c => c.GetString().Trim() == header.Trim())?.Address.ColumnNumber;
                    if (column.HasValue)
                        columns[header] = column.Value;
                    else if (requiredColumns.Contains(header))
                        throw new ExcelFileException($"ستون '{header}' در فایل اکسل پیدا نشد.");
                }

                // LastRowUsed is null for an empty sheet; fewer than two used rows means there are
                // headers only.
                int lastRow = worksheet.LastRowUsed()?.RowNumber() ?? 0;
                if (lastRow < 2)
                    throw new ExcelFileException("هیچ داده‌ای در فایل اکسل پیدا نشد.");

                // Example: lastRow 101 gives 100 data rows, so row 51 reports (51-1)*100/100 = 50
                // percent.
                int totalRows = lastRow - 1;
                progress?.Report((0, $"در حال خواندن {totalRows} ردیف از اکسل...", null, null));

                for (int row = 2; row <= lastRow; row++)
                {
                    var currentRow = worksheet.Row(row);
                    // Blank rows are skipped silently and are not counted as errors.
                    if (currentRow.IsEmpty())
                        continue;
                    try
                    {
                        // The lookup returns the mapped cell's text as formatted in the sheet,
                        // trimmed, so dates and amounts arrive as display strings; an unmapped or
                        // null header gives null. Any exception from the row builder, such as an
                        // empty required field, is caught below.
                        data.Add(readRow(header => header != null && columns.TryGetValue(header, out var c) ? currentRow.Cell(c).GetFormattedString().Trim() : null, row));
                    }
                    catch (Exception ex)
                    {
                        var errorMsg = $"خطا در ردیف {row}: {ex.Message}";
                        errors.Add(errorMsg);
                        // A failed row is reported as a warning at the current percent, and
                        // reading goes on with the next row.
                        progress?.Report(((int)((row - 1) * 100.0 / totalRows), null, errorMsg, null));
                        continue;
                    }

                    // Progress messages are limited to every tenth row number plus the last row.
                    if (row % 10 == 0 || row == lastRow)
                        progress?.Report(((int)((row - 1) * 100.0 / totalRows), $"در حال خواندن ردیف {row} از {lastRow}", null, null));
                }
            }
            catch (ExcelFileException)
            {
                // Rethrown unchanged so the handlers below do not wrap its message a second time.
                throw;
            }
            catch (IOException ioEx)
            {
                throw new ExcelFileException($"خطا در دسترسی به فایل اکسل: \n\n{ioEx.Message}");
            }
            catch (Exception ex)
            {
                throw new ExcelFileException($"خطا در خواندن فایل اکسل: \n\n{ex.Message}", ex);
            }

            // When every row failed or was blank, the joined row errors are sent as an error
            // report and included in the final exception.
            if (!data.Any())
            {
                var errorMsg = errors.Any() ? string.Join("\n", errors) : "هیچ داده‌ای در فایل اکسل پیدا نشد.";
                progress?.Report((0, null, null, errorMsg));
                throw new ExcelFileException($"هیچ داده‌ی معتبری در فایل اکسل پیدا نشد.\n{errorMsg}");
            }

            // Success still carries any row errors as one warning text, so the caller can show the
            // skipped rows.
            progress?.Report((100, "خواندن اکسل با موفقیت پایان یافت.", errors.Any() ? string.Join("\n", errors) : null, null));
            return data;
        }

        /// <summary>
        /// This plain Exception is caught per row by ReadRows and turned into a row error message.
        /// </summary>
        private static string Required(string value, string title) =>
            string.IsNullOrWhiteSpace(value) ? throw new Exception($"{title} خالی است.") : value;

        private static string NullIfEmpty(string value) => string.IsNullOrWhiteSpace(value) ? null : value;

        private static decimal? ParseAmount(string value)
        {
            // Removes thousands separators (the ASCII comma and the Arabic thousands separator),
            // both spellings of the currency word, and spaces. Example: "1,250,000 ریال" becomes
            // "1250000".
            var text = value?.Replace(",", "").Replace("٬", "").Replace("ريال", "").Replace("ریال", "").Replace(" ", "");
            if (string.IsNullOrEmpty(text))
                return null;
            // The invariant culture makes the dot the decimal separator, so "12.5" parses while
            // "12/5" throws, and ReadRows records that as a row error.
            return decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var amount)
                ? amount
                : throw new Exception($"مبلغ '{value}' معتبر نیست.");
        }
    }
}
