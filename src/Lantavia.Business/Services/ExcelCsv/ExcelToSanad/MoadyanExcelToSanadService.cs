/*
 * Imports invoice rows from a CSV or Excel file and turns each row into one temporary accounting
 * document (Sanad) with debit and credit lines. Each row has a date column, an amount-without-VAT
 * column, a VAT column and an optional description column. The async entry point picks a reader by
 * the file type in the account info, reports progress through a four-slot tuple, and hands the
 * parsed rows to the generator. Both readers find columns by exact header text, skip bad rows
 * while collecting their messages, and throw when no valid row remains. The generator numbers
 * documents consecutively from the next number the sanad service gives, checks each date against
 * the selected financial year, and builds the lines differently for sales and purchases.
 */
using ClosedXML.Excel;
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Excel;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomExceptions;
using Lantavia.UI.Helper.Excel;

namespace Lantavia.Business.Services.ExcelCsv.ExcelToSanad
{
    /// <summary>
    /// سرویس واردات اسناد از اکسل/CSV صورتحساب خرید/فروش در قالب ۹ ستونه مودیان
    /// </summary>
    public class MoadyanExcelToSanadService : IMoadyanExcelToSanadService
    {
        #region Dependencies

        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Supplies the current company and financial year ids, used both to request the first
        /// document number and to stamp every generated document.
        /// </summary>
        private readonly IApplicationStateService _appState;
        /// <summary>
        /// Used only to obtain the first document number; later numbers are counted up locally.
        /// </summary>
        private readonly ISanadService _sanadService;

        public MoadyanExcelToSanadService(IUnitOfWork unitOfWork, IApplicationStateService appState, ISanadService sanadService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _sanadService = sanadService;
        }

        #endregion

        #region Public Methods - Main Import

        /// <summary>
        /// واردات فایل اکسل/CSV و تبدیل به سند با progress bar
        /// </summary>
        public async Task<List<Sanad>> MakeSanadFromMoadyanExcelWithProgressBarAsync(
            string filePath,
            MoadyanExcelToSanadColumnMapping mapping,
            ExcelHesabInfo2col _hesabInfo,
            IProgress<(int Percent, string Message, string ItemText, string ErrorText)> progress = null,
            bool isFromSales = true)
        {
            // ۱) اعتبارسنجی ورودی
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("مسیر فایل اکسل معتبر نیست.", nameof(filePath));

            // ۲) خواندن فایل اکسل یا CSV
            progress?.Report((0, "در حال بارگذاری از اکسل...", null, null));
            // Yields once so the caller regains control before the synchronous file read begins;
            // the read itself is not moved off the current context.
            await Task.Yield();

            List<MoadyanExcelToSanadRowData> excelRows;
            // Any file type other than Csv goes to the Excel reader, which is called with write
            // access required.
            if (_hesabInfo.FileType == ImportFileType.Csv)
            {
                // خواندن CSV
                excelRows = ReadCsvFile2SanadWithProgressBar(filePath, mapping, progress);
            }
            else
            {
                // خواندن اکسل
                excelRows = ReadExcelFile2SanadWithProgressBar(filePath, mapping, true, progress);
            }

            // Reports through the error slot of the progress tuple and returns null rather than an
            // empty list, so callers must check for null.
            if (excelRows == null || !excelRows.Any())
            {
                progress?.Report((0, null, null, "هیچ داده‌ای برای ساخت سند در فایل اکسل پیدا نشد."));
                return null;
            }

            // ۳) تولید سند از داده‌های اکسل
            progress?.Report((50, "در حال تبدیل اکسل به سند...", null, null));
            await Task.Yield();

            // Any ExcelFileException from a bad date, a date outside the financial year or a
            // missing VAT account aborts the whole import, and no partial list is returned.
            var sanadList = await GenerateSanadListFromMoadyanExcelData(excelRows, _hesabInfo, isFromSales);

            progress?.Report((100, "تبدیل اکسل به سند با موفق انجام شد", null, null));
            return sanadList;
        }

        #endregion

        #region Public Methods - Excel Reading

        /// <summary>
        /// خواندن CSV با progress bar
        /// </summary>
        public static List<MoadyanExcelToSanadRowData> ReadCsvFile2SanadWithProgressBar(string filePath, MoadyanExcelToSanadColumnMapping mapping, IProgress<(int Percent, string Message, string ItemText, string ErrorText)> progress = null)
        {
            var listExcels = new List<MoadyanExcelToSanadRowData>();
            // Row failures are collected here instead of stopping the read, and they are passed
            // back only through progress reports.
            var errors = new List<string>();

            // The header row is required, and the delimiter is a fixed comma read under the
            // invariant culture. BadDataFound and MissingFieldFound are null so CsvHelper raises
            // no callback for malformed or short records, leaving validity to the row checks
            // below.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
                IgnoreBlankLines = true,
                BadDataFound = null,
                MissingFieldFound = null,
                TrimOptions = TrimOptions.Trim,
                Delimiter = ","
            };

            using (var reader = new StreamReader(filePath, Encoding.UTF8))
            using (var csv = new CsvReader(reader, csvConfig))
            {
                // Read must come before ReadHeader so the first record is loaded and taken as the
                // header; HeaderRecord then holds the names matched below.
                csv.Read();
                csv.ReadHeader();
                var headers = csv.HeaderRecord;

                // پیدا کردن اندیس ستون‌ها
                var tarikhIdx = Array.IndexOf(headers, mapping.TarikhSodorColumn);
                // Array.IndexOf compares whole strings, so a header must equal the mapped name
                // exactly, and with duplicate headers the first one wins.
                var mablaghIdx = Array.IndexOf(headers, mapping.MablaghWithOutVatColumn);
                var vatIdx = Array.IndexOf(headers, mapping.MablaghVatColumn);

                // A missing required column aborts before any data record is read.
                if (tarikhIdx < 0) throw new ExcelFileException($"ستون '{mapping.TarikhSodorColumn}' در CSV پیدا نشد.");
                if (mablaghIdx < 0) throw new ExcelFileException($"ستون '{mapping.MablaghWithOutVatColumn}' در CSV پیدا نشد.");
                if (vatIdx < 0) throw new ExcelFileException($"ستون '{mapping.MablaghVatColumn}' در CSV پیدا نشد.");

                // ستون شرح سند (اختیاری)
                int? sharhIdx = null;
                // The description column is optional: an empty mapping or a header that is not
                // found leaves sharhIdx null without an error.
                if (!string.IsNullOrWhiteSpace(mapping.SharhSanadColumn))
                {
                    var idx = Array.IndexOf(headers, mapping.SharhSanadColumn);
                    if (idx >= 0) sharhIdx = idx;
                }

                // The header counts as row 1, so the first data record is reported as row 2. Blank
                // lines skipped by IgnoreBlankLines do not advance the count, so numbers can
                // differ from physical line numbers.
                int rowNum = 1; // اولین رکورد بعد از header
                while (csv.Read())
                {
                    rowNum++;
                    try
                    {
                        var tarikh = csv.GetField(tarikhIdx)?.Trim();
                        if (string.IsNullOrWhiteSpace(tarikh))
                            throw new Exception("تاریخ صدور خالی است.");

                        // مبلغ بدون مالیات
                        var mablaghStr = csv.GetField(mablaghIdx)?.Replace(",", "")?.Replace("٬", "")?.Replace("ريال", "")?.Replace("ریال", "")?.Trim();
                        // Thousands separators (ASCII comma and Arabic comma) and both spellings
                        // of the rial unit are stripped first, e.g. '1,250,000 ریال' becomes
                        // '1250000'. NumberStyles.Any also accepts a sign, a decimal point,
                        // parentheses and an exponent, so negative amounts parse. Persian or
                        // Arabic-Indic digits are not converted and fail here.
                        if (!decimal.TryParse(mablaghStr, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal mablaghWithOutVat))
                            throw new Exception($"مبلغ بهای کالا/خدمات معتبر نیست: {mablaghStr}");

                        // مالیات
                        var vatStr = csv.GetField(vatIdx)?.Replace(",", "")?.Replace("٬", "")?.Replace("ريال", "")?.Replace("ریال", "")?.Trim();
                        // The VAT column goes through the same cleanup and parse as the net
                        // amount.
                        if (!decimal.TryParse(vatStr, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal mablaghVat))
                            throw new Exception($"مبلغ کل معتبر نیست: {vatStr}");

                        // شرح سند (اختیاری)
                        string sharhSanad = null;
                        if (sharhIdx.HasValue)
                        {
                            var sharhStr = csv.GetField(sharhIdx.Value)?.Trim();
                            // Whitespace-only descriptions become null.
                            sharhSanad = string.IsNullOrWhiteSpace(sharhStr) ? null : sharhStr;
                        }

                        var rowData = new MoadyanExcelToSanadRowData
                        {
                            TarikhSodor = tarikh,
                            MablaghVat = mablaghVat,
                            MablaghWithOutVat = mablaghWithOutVat,
                            SharhSanad = sharhSanad
                        };

                        listExcels.Add(rowData);
                    }
                    catch (Exception ex)
                    {
                        var msg = $"خطا در ردیف {rowNum}: {ex.Message}";
                        errors.Add(msg);
                        // The failing row is recorded and skipped; in this report the percent slot
                        // carries rowNum and the item-text slot carries the message.
                        progress?.Report((rowNum, null, msg, null));
                    }
                }
            }

            // Throws when every record failed or the file held only a header; the collected row
            // messages are not part of this exception.
            if (!listExcels.Any())
                throw new ExcelFileException("هیچ داده‌ی معتبری در فایل CSV پیدا نشد.");

            // Row errors are joined with newlines into the item-text slot of the final report,
            // which still carries the success message.
            progress?.Report((100, "خواندن CSV با موفقیت پایان یافت.", errors.Any() ? string.Join("\n", errors) : null, null));
            return listExcels;
        }

        /// <summary>
        /// خواندن فایل اکسل با progress bar
        /// </summary>
        public static List<MoadyanExcelToSanadRowData> ReadExcelFile2SanadWithProgressBar(string filePath, MoadyanExcelToSanadColumnMapping mapping, bool requireWriteAccess = true, IProgress<(int Percent, string Message, string ItemText, string ErrorText)> progress = null)
        {
            // ابتدا اعتبارسنجی فرمت فایل
            ReadExcelService.ValidateExcelFileFormat(filePath, requireWriteAccess);

            var listExcels = new List<MoadyanExcelToSanadRowData>();
            var errors = new List<string>();

            // The format check above runs outside this try, so its exceptions reach the caller
            // unwrapped, while everything inside is rewrapped by the catch blocks below.
            try
            {
                using (var workbook = new XLWorkbook(filePath))
                {
                    // Only the first worksheet is read; any others are ignored.
                    var worksheet = workbook.Worksheets.FirstOrDefault();
                    if (worksheet == null)
                        throw new ExcelFileException("هیچ شیتی در فایل اکسل یافت نشد.");

                    // پیدا کردن ستون‌ها
                    var tarikhCol = worksheet.Row(1).Cells().FirstOrDefault(c => c.Value.ToString() == mapping.TarikhSodorColumn)?.Address.ColumnNumber
                        ?? throw new ExcelFileException($"ستون '{mapping.TarikhSodorColumn}' در فایل اکسل پیدا نشد.");

                    // Row 1 cells are compared by exact Value text, and the first matching cell
                    // supplies the column number. A required column that is not found throws here.
                    var mablaghCol = worksheet.Row(1).Cells().FirstOrDefault(c => c.Value.ToString() == mapping.MablaghWithOutVatColumn)?.Address.ColumnNumber
                        ?? throw new ExcelFileException($"ستون '{mapping.MablaghWithOutVatColumn}' در فایل اکسل پیدا نشد.");

                    var vatCol = worksheet.Row(1).Cells().FirstOrDefault(c => c.Value.ToString() == mapping.MablaghVatColumn)?.Address.ColumnNumber
                        ?? throw new ExcelFileException($"ستون '{mapping.MablaghVatColumn}' در فایل اکسل پیدا نشد.");

                    var lastRow = worksheet.LastRowUsed();
                    // LastRowUsed is null on an empty sheet, and a last used row of 1 means
                    // headers only; both cases throw before the loop.
                    if (lastRow == null || lastRow.RowNumber() < 2)
                        throw new ExcelFileException("هیچ داده‌ای در فایل اکسل پیدا نشد.");

                    // پیدا کردن ستون شرح سند (اختیاری)
                    int? sharhCol = null;
                    if (!string.IsNullOrWhiteSpace(mapping.SharhSanadColumn))
                    {
                        // If the description header is not found, sharhCol stays null and every
                        // description is left null.
                        sharhCol = worksheet.Row(1).Cells().FirstOrDefault(c => c.Value.ToString() == mapping.SharhSanadColumn)?.Address.ColumnNumber;
                    }

                    // Counts the data rows below the header, e.g. a last row of 51 gives 50. The
                    // check above keeps this at least 1, so the percentage divisions cannot divide
                    // by zero.
                    int totalRows = lastRow.RowNumber() - 1;

                    progress?.Report((0, $"در حال خواندن {totalRows} ردیف از اکسل...", null, null));

                    // Empty rows between header and last used row are still visited; they fail on
                    // the empty date and are recorded as errors.
                    for (int row = 2; row <= lastRow.RowNumber(); row++)
                    {
                        try
                        {
                            var currentRow = worksheet.Row(row);

                            // خواندن تاریخ صدور
                            var tarikhCell = currentRow.Cell(tarikhCol);
                            // The date is kept as text here and only parsed in the generator.
                            var tarikh = tarikhCell.GetString()?.Trim();
                            if (string.IsNullOrWhiteSpace(tarikh))
                                throw new Exception("تاریخ صدور خالی است.");

                            // خواندن مبلغ بدون مالیات
                            var mablaghCell = currentRow.Cell(mablaghCol);
                            decimal mablaghWithOutVat = 0;
                            // Unlike the CSV reader, spaces inside the text are also removed, e.g.
                            // '1 250 000' parses as 1250000.
                            var mablaghStr = mablaghCell.GetString()?.Trim()?.Replace(",", "")?.Replace("٬", "")?.Replace("ريال", "")?.Replace("ریال", "")?.Replace(" ", "");
                            // On a failed parse, a value that starts like yyyy/m/d, e.g.
                            // '1403/5/12', points to a wrongly mapped column and gets its own
                            // message.
                            if (!decimal.TryParse(mablaghStr, NumberStyles.Any, CultureInfo.InvariantCulture, out mablaghWithOutVat))
                            {
                                // بررسی: آیا مقدار سلول شبیه تاریخ است؟
                                if (System.Text.RegularExpressions.Regex.IsMatch(mablaghStr, @"^\d{4}/\d{1,2}/\d{1,2}"))
                                {
                                    throw new Exception($"به نظر می‌رسد ستون انتخاب‌شده برای 'مبلغ کل' در واقع ستون تاریخ است. مقدار سلول: '{mablaghStr}'");
                                }
                                throw new Exception($"مبلغ کل معتبر نیست. مقدار سلول: '{mablaghStr}'");
                            }

                            // خواندن مالیات
                            var vatCell = currentRow.Cell(vatCol);
                            decimal mablaghVat = 0;
                            var vatStr = vatCell.GetString()?.Trim()?.Replace(",", "")?.Replace("٬", "")?.Replace("ريال", "")?.Replace("ریال", "")?.Replace(" ", "");
                            // The VAT cell gets the same cleanup, parse and date-shaped check as
                            // the net amount.
                            if (!decimal.TryParse(vatStr, NumberStyles.Any, CultureInfo.InvariantCulture, out mablaghVat))
                            {
                                // بررسی: آیا مقدار سلول شبیه تاریخ است؟
                                if (System.Text.RegularExpressions.Regex.IsMatch(vatStr, @"^\d{4}/\d{1,2}/\d{1,2}"))
                                {
                                    throw new Exception($"به نظر می‌رسد ستون انتخاب‌شده برای 'مبلغ کل' در واقع ستون تاریخ است. مقدار سلول: '{vatStr}'");
                                }
                                throw new Exception($"مبلغ کل معتبر نیست. مقدار سلول: '{vatStr}'");
                            }

                            // خواندن شرح سند (اختیاری)
                            string sharhSanad = null;
                            if (sharhCol.HasValue)
                            {
                                var sharhCell = currentRow.Cell(sharhCol.Value);
                                // An empty cell yields an empty string here rather than null,
                                // unlike the CSV reader.
                                sharhSanad = sharhCell.GetString()?.Trim();
                            }

                            // ایجاد ردیف داده
                            var rowData = new MoadyanExcelToSanadRowData
                            {
                                TarikhSodor = tarikh,
                                MablaghVat = mablaghVat,
                                MablaghWithOutVat = mablaghWithOutVat,
                                SharhSanad = sharhSanad
                            };

                            listExcels.Add(rowData);
                        }
                        catch (Exception ex)
                        {
                            var errorMsg = $"خطا در ردیف {row}: {ex.Message}";
                            errors.Add(errorMsg);
                            // Row errors use the sheet row number, and progress gets the share of
                            // rows passed so far; continue skips the periodic report below.
                            progress?.Report(((int)((row - 1) * 100.0 / totalRows), null, errorMsg, null));
                            // ادامه خواندن سایر ردیف‌ها
                            continue;
                        }

                        // Reports on every tenth sheet row and on the last row; with a last row of
                        // 51, row 10 gives (10 - 1) * 100 / 50 = 18 percent.
                        if (row % 10 == 0 || row == lastRow.RowNumber())
                        {
                            int percent = (int)((row - 1) * 100.0 / totalRows);
                            progress?.Report((percent, $"در حال خواندن ردیف {row} از {lastRow.RowNumber()}", null, null));
                        }
                    }
                }
            }
            catch (System.IO.IOException ioEx)
            {
                // IOExceptions, such as a sharing violation while another program holds the file,
                // become an access-error ExcelFileException.
                throw new ExcelFileException($"خطا در دسترسی به فایل اکسل: \n\n{ioEx.Message}");
            }
            catch (Exception ex)
            {
                // Every other failure is rewrapped with the advice to re-save the file as XLSX.
                // This includes the ExcelFileExceptions thrown deliberately above inside the try,
                // such as a missing column.
                throw new ExcelFileException(
                    $"خطا در خواندن فایل اکسل: \n\n{ex.Message}"
                    + "\n\nفرمت فایل اکسل پشتیبانی نمی‌شود یا فایل خراب است. لطفاً فایل را باز کرده و با گزینه 'Save As' به صورت XLSX ذخیره کنید و دوباره امتحان کنید."
                );
            }

            if (!listExcels.Any())
            {
                // This check sits outside the try, so its exception is not rewrapped. The joined
                // row errors go both to the error slot of progress and into the thrown message.
                var errorMsg = errors.Any() ? string.Join("\n", errors) : "هیچ داده‌ای در فایل اکسل پیدا نشد.";
                progress?.Report((0, null, null, errorMsg));
                throw new ExcelFileException($"هیچ داده‌ی معتبری در فایل اکسل پیدا نشد.\n{errorMsg}");
            }

            // Collected row errors travel in the item-text slot next to the success message.
            progress?.Report((100, "خواندن اکسل با موفقیت پایان یافت.", errors.Any() ? string.Join("\n", errors) : null, null));
            return listExcels;
        }

        #endregion

        #region Private Helper Methods
        /// <summary>
        /// تولید سند از داده‌های اکسل صورتحساب خرید/فروش
        /// </summary>
        public async Task<List<Sanad>> GenerateSanadListFromMoadyanExcelData(
            List<MoadyanExcelToSanadRowData> excelData,
            ExcelHesabInfo2col hesabInfo,
            bool isForSales = true)
        {
            var sanadList = new List<Sanad>();
            // The service supplies the next number for the current company and year as a string;
            // it must parse as an int or int.Parse throws FormatException.
            string firstSanadNumber = await _sanadService.GenerateNextSanadNumberAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId);
            // Later documents take counter + 1, + 2 and so on, computed here rather than requested
            // from the service.
            int sanadNumberCounter = int.Parse(firstSanadNumber);

            foreach (var row in excelData)
            {
                // تبدیل تاریخ
                long unixDate;
                try
                {
                    // The Persian date text becomes Unix milliseconds; a DateException from the
                    // converter is caught below and rewrapped with the row's date text.
                    unixDate = DateConverter.ConvertPersianDateTimeStringToUnixMilliseconds(row.TarikhSodor);

                    // --- افزود محدودیت تاریخ صورتحساب در محدوده سال مالی ---
                    if (unixDate < hesabInfo.FinancialYear.StartDateUnix || unixDate > hesabInfo.FinancialYear.EndDateUnix)
                    {
                        // Dates before the financial year's start or after its end (both compared
                        // in Unix milliseconds, bounds inclusive) abort the whole import. This
                        // ExcelFileException is not caught by the DateException handler.
                        string start = hesabInfo.FinancialYear.StartDateShamsi;
                        string end = hesabInfo.FinancialYear.EndDateShamsi;
                        throw new ExcelFileException(
                            $"تاریخ صورتحساب «{row.TarikhSodor}» خارج از محدوده سال مالی انتخاب‌شده است.\n\n"
                            + $"سال مالی انتخاب‌شده: {start} تا {end}\n\n"
                            + "لطفاً سال مالی صحیح را انتخاب کنید یا تاریخ صورتحساب‌های فایل اکسل را بررسی کنید.");
                    }
                }
                catch (DateException dex)
                {
                    throw new ExcelFileException($"خطا در خواندن تاریخ '{row.TarikhSodor}' از اکسل", dex);
                }

                // مبالغ
                decimal mablaghVat = row.MablaghVat;
                decimal mablaghWithOutVat = row.MablaghWithOutVat;
                // The invoice total, e.g. 1,000,000 net plus 100,000 VAT gives 1,100,000.
                decimal mablaghKol = mablaghVat + mablaghWithOutVat;

                // بررسی اولیه: اگر مبلغ مالیات بالای صفر است ولی حسابش انتخاب نشده، پیغام خطا بده
                if (mablaghVat > 0 && hesabInfo.hesabVat == null)
                {
                    // A positive VAT with no VAT account stops the import at the first such row. A
                    // zero VAT needs no account and produces no VAT line.
                    throw new ExcelFileException(
                        $"برای صورتحساب با تاریخ '{row.TarikhSodor}'، " +
                        $"مبلغ مالیات بر ارزش افزوده {mablaghVat:N0} ریال است، " +
                        $"اما حساب مالیات بر ارزش افزوده انتخاب نشده است. لطفاً حساب مالیات بر ارزش افزوده را انتخاب کنید و دوباره عملیات را انجام دهید.");
                }

                var radifList = new List<SanadItem>();

                // Sales: the bedehkar account is debited with the total, and the bestankar account
                // is credited with the net amount and the VAT account with the VAT. With the
                // example above, the 1,100,000 debit equals the 1,000,000 + 100,000 credits.
                if (isForSales)
                {
                    // برای فروش:
                    // ۱) حساب بدهکار = مبلغ کل فاکتور
                    radifList.Add(new SanadItem
                    {
                        HesabId = hesabInfo.hesabBedehkar.Id,
                        HesabCodeSnapshot = hesabInfo.hesabBedehkar.Code,
                        HesabTitleSnapshot = hesabInfo.hesabBedehkar.Title,
                        MablaghBedehkar = mablaghKol,
                        MablaghBestankar = 0,
                        CreatedBy = "MoadyanExcelImportService",
                        CreatedDate = DateTime.Now
                    });

                    // ۲) حساب بستانکار = مبلغ بدون مالیات
                    radifList.Add(new SanadItem
                    {
                        HesabId = hesabInfo.hesabBestankar.Id,
                        HesabCodeSnapshot = hesabInfo.hesabBestankar.Code,
                        HesabTitleSnapshot = hesabInfo.hesabBestankar.Title,
                        MablaghBedehkar = 0,
                        MablaghBestankar = mablaghWithOutVat,
                        CreatedBy = "MoadyanExcelImportService",
                        CreatedDate = DateTime.Now
                    });

                    // ۳) حساب مالیات بستانکار = مبلغ مالیات
                    if (mablaghVat > 0 && hesabInfo.hesabVat != null)
                    {
                        // The VAT line is added only for a positive VAT, which keeps a zero-VAT
                        // invoice at two balanced lines.
                        radifList.Add(new SanadItem
                        {
                            HesabId = hesabInfo.hesabVat.Id,
                            HesabCodeSnapshot = hesabInfo.hesabVat.Code,
                            HesabTitleSnapshot = hesabInfo.hesabVat.Title,
                            MablaghBedehkar = 0,
                            MablaghBestankar = mablaghVat,
                            CreatedBy = "MoadyanExcelImportService",
                            CreatedDate = DateTime.Now
                        });
                    }
                }
                else
                {
                    // برای خرید:
                    // ۱) حساب بدهکار = مبلغ بدون مالیات
                    radifList.Add(new SanadItem
                    {
                        HesabId = hesabInfo.hesabBedehkar.Id,
                        HesabCodeSnapshot = hesabInfo.hesabBedehkar.Code,
                        HesabTitleSnapshot = hesabInfo.hesabBedehkar.Title,
                        MablaghBedehkar = mablaghWithOutVat,
                        MablaghBestankar = 0,
                        CreatedBy = "MoadyanExcelImportService",
                        CreatedDate = DateTime.Now
                    });

                    // ۲) حساب مالیات بدهکار = مبلغ مالیات
                    if (mablaghVat > 0 && hesabInfo.hesabVat != null)
                    {
                        // Purchases mirror sales: the net amount and the VAT are debited, and the
                        // bestankar account is credited with the total. The lines are ordered net
                        // debit, VAT debit, total credit.
                        radifList.Add(new SanadItem
                        {
                            HesabId = hesabInfo.hesabVat.Id,
                            HesabCodeSnapshot = hesabInfo.hesabVat.Code,
                            HesabTitleSnapshot = hesabInfo.hesabVat.Title,
                            MablaghBedehkar = mablaghVat,
                            MablaghBestankar = 0,
                            CreatedBy = "MoadyanExcelImportService",
                            CreatedDate = DateTime.Now
                        });
                    }

                    // ۳) حساب بستانکار = مبلغ کل فاکتور
                    radifList.Add(new SanadItem
                    {
                        HesabId = hesabInfo.hesabBestankar.Id,
                        HesabCodeSnapshot = hesabInfo.hesabBestankar.Code,
                        HesabTitleSnapshot = hesabInfo.hesabBestankar.Title,
                        MablaghBedehkar = 0,
                        MablaghBestankar = mablaghKol,
                        CreatedBy = "MoadyanExcelImportService",
                        CreatedDate = DateTime.Now
                    });
                }

                // The number is zero-padded to at least six digits, e.g. counter 42 becomes
                // '000042'. The Shamsi date and month come from the same Unix value, and every
                // document starts as Movaghat with Excel as its source.
                var sanad = new Sanad
                {
                    ShomareSanad = sanadNumberCounter.ToString("D6"),
                    TarikhSanadUnix = unixDate,
                    TarikhSanadShamsi = DateConverter.ConvertUnixToPersianDate(unixDate),
                    CompanyId = _appState.CurrentCompanyId,
                    FinancialYearId = _appState.CurrentFinancialYearId,
                    Mah = DateConverter.ConvertUnixMsToPersianMah(unixDate),
                    SharhSanad = row.SharhSanad,
                    VaziatSanad = VaziatSanadEnum.Movaghat,
                    NoeSanad = Core.Enums.NoeSanadEnum.Normal,
                    SourceSystem = SanadSourceSystemEnum.Excel,
                    CreatedBy = "MoadyanExcelImportService",
                    CreatedDate = DateTime.Now,
                    SanadItems = radifList
                };

                sanadList.Add(sanad);
                // Incremented only after a successful row; any exception above ends the loop, so
                // numbers stay consecutive within the returned list.
                sanadNumberCounter++;
            }

            return sanadList;
        }
     

        #endregion
    }

    #region Helper Classes

    /// <summary>
    /// ستون‌های انتخاب شده برای واردات اکسل صورتحساب مودیان
    /// </summary>
    public class MoadyanExcelToSanadRowData
    {
        /// <summary>
        /// Holds the trimmed date text as read; it must be a Persian date that the DateConverter
        /// accepts.
        /// </summary>
        public string TarikhSodor { get; set; }              // تاریخ صدور[YYYYMMDD]
        public decimal MablaghWithOutVat { get; set; }       // مبلغ بدون مالیات = مبلغ بهای کالا/خدمات
        /// <summary>
        /// Holds the VAT amount parsed from the mapped VAT column; the generator adds it to
        /// MablaghWithOutVat to get the invoice total.
        /// </summary>
        public decimal MablaghVat { get; set; }              // مبلغ کل = مبلغ کل
        public string SharhSanad { get; set; }               // شرح سند (اختیاری)
    }

    /// <summary>
    /// ستون‌های انتخاب شده برای واردات اکسل صورتحساب مودیان
    /// </summary>
    public class MoadyanExcelToSanadColumnMapping
    {
        /// <summary>
        /// Each value must equal a header cell's text exactly; SharhSanadColumn may be empty to
        /// skip descriptions.
        /// </summary>
        public string TarikhSodorColumn { get; set; }        // تاریخ صدور[YYYYMMDD]
        public string MablaghWithOutVatColumn { get; set; }  // مبلغ بدون مالیات = مبلغ بهای کالا/خدمات
        public string MablaghVatColumn { get; set; }         // مبلغ کل = مبلغ کل
        public string SharhSanadColumn { get; set; }         // شرح سند (اختیاری)
    }
    #endregion
}
