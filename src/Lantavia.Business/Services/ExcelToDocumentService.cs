/*
 * Turns rows from an Excel or CSV import into accounting vouchers (Sanad) with their items, all
 * stamped with the current company and financial year. Two layouts are handled. In the 2col layout
 * each row becomes one voucher whose total is split between the debit, credit and optional VAT
 * accounts given in ExcelHesabInfo2col. In the general layout, consecutive rows sharing a voucher
 * number become one voucher, and each row's account is found by its code. The Make methods read
 * the file, report progress and pass the rows to a Generate method; every generator asks
 * ISanadService once for the next free voucher number and then numbers its vouchers by counting up
 * locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lantavia.Business.Services.ExcelCsv;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Excel;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomExceptions;
using Lantavia.UI.Helper.Excel;

namespace Lantavia.Business.Services
{
    /// <summary>
    /// Builds voucher lists in memory and returns them to the caller; none of the shown methods
    /// save them.
    /// </summary>
    public class ExcelToDocumentService : IExcelToDocumentService
    {
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Supplies the current company and financial year ids, which are stamped on each generated
        /// voucher and passed to the numbering service.
        /// </summary>
        private readonly IApplicationStateService _appState;
        /// <summary>
        /// Called once per generation call for the first free voucher number; every later number in
        /// the same batch is derived by incrementing.
        /// </summary>
        private readonly ISanadService _sanadService;

        public ExcelToDocumentService(IUnitOfWork unitOfWork, IApplicationStateService appState, ISanadService sanadService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _sanadService = sanadService;
        }

        /// <summary>
        /// Strict 2col generator: the first row with a bad or out-of-year date throws, so no
        /// partial list is returned. Each voucher gets two or three items that balance: debits and
        /// credits both total the row's MablaghKol.
        /// </summary>
        public async Task<List<Sanad>> GenerateSanadListFromExcelData2col(
            List<ExcelRowData2col> excelData,
            ExcelHesabInfo2col hesabInfo,
            bool isForSales = true)
        {
            var sanadList = new List<Sanad>();
            // int.Parse throws if the returned number is not plain digits; the counter is then
            // formatted with D6, so 123 becomes "000123", the next voucher "000124".
            string firstSanadNumber = await _sanadService.GenerateNextSanadNumberAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId);
            var sanadNumberCounter = int.Parse(firstSanadNumber);
            foreach (var row in excelData)
            {
                long unixDate;
                try
                {
                    // Only DateException from the conversion is wrapped by the catch below; it is
                    // rethrown as ExcelFileException carrying the original as inner exception.
                    unixDate = DateConverter.ConvertPersianDateTimeStringToUnixMilliseconds(row.TarikhSodor);
                    // Both year boundaries are allowed; only dates strictly before the start or
                    // after the end are rejected.
                    if (unixDate < hesabInfo.FinancialYear.StartDateUnix || unixDate > hesabInfo.FinancialYear.EndDateUnix)
                    {
                        var start = hesabInfo.FinancialYear.StartDateShamsi;
                        var end = hesabInfo.FinancialYear.EndDateShamsi;
                        throw new ExcelFileException($"تاریخ  ({row.TarikhSodor}) خارج از بازه سال مالی ({start} تا {end}) است.");
                    }
                }
                catch (DateException dex)
                {
                    throw new ExcelFileException($"خطا در خواندن تاریخ '{row.TarikhSodor}' از اکسل", dex);
                }

                // The VAT share is pulled out of the gross amount rather than added on top of it.
                var vat = hesabInfo.vat;
                var mablaghKol = row.MablaghKol;
                var mablaghVat = 0m;
                // VAT is split off only when a rate above zero and a VAT account are both present;
                // otherwise mablaghVat stays 0 and the whole amount goes to the main accounts.
                if (vat > 0 && hesabInfo.hesabVat != null)
                {
                    // Inclusive-VAT formula kol × vat / (100 + vat): kol 1,090,000 at vat 9 gives
                    // 90,000 and a net of 1,000,000; kol 1000 at vat 9 gives 82.57, rounded to 83,
                    // leaving 917.
                    var rawVat = mablaghKol * (decimal)vat / (100m + (decimal)vat);
                    mablaghVat = Math.Round(rawVat, 0, MidpointRounding.AwayFromZero);
                }
                // Computed after rounding, so net plus VAT always equals mablaghKol and the
                // voucher stays balanced.
                var mablaghAsli = mablaghKol - mablaghVat;

                var radifList = new List<SanadItem>();

                // اعمال فلگ isForSales در نحوه ایجاد ردیف ها
                if (isForSales)
                {
                    // فروش: بدهکار مشتری، بستانکار حساب فروش
                    radifList.Add(new SanadItem
                    {
                        HesabId = hesabInfo.hesabBedehkar.Id,
                        HesabCodeSnapshot = hesabInfo.hesabBedehkar.Code,
                        HesabTitleSnapshot = hesabInfo.hesabBedehkar.Title,
                        MablaghBedehkar = mablaghKol,
                        MablaghBestankar = 0,
                        CreatedBy = "ExcelImport2colService",
                        CreatedDate = DateTime.Now
                    });
                    // Sales credit goes to the revenue side at the net amount only; the VAT part
                    // is credited separately below.
                    radifList.Add(new SanadItem
                    {
                        HesabId = hesabInfo.hesabBestankar.Id,
                        HesabCodeSnapshot = hesabInfo.hesabBestankar.Code,
                        HesabTitleSnapshot = hesabInfo.hesabBestankar.Title,
                        MablaghBedehkar = 0,
                        MablaghBestankar = mablaghAsli,
                        CreatedBy = "ExcelImport2colService",
                        CreatedDate = DateTime.Now
                    });
                    // Same condition as the VAT split, so a VAT item exists exactly when
                    // mablaghVat was computed.
                    if (vat > 0 && hesabInfo.hesabVat != null)
                    {
                        radifList.Add(new SanadItem
                        {
                            HesabId = hesabInfo.hesabVat.Id,
                            HesabCodeSnapshot = hesabInfo.hesabVat.Code,
                            HesabTitleSnapshot = hesabInfo.hesabVat.Title,
                            MablaghBedehkar = 0,
                            MablaghBestankar = mablaghVat,
                            CreatedBy = "ExcelImport2colService",
                            CreatedDate = DateTime.Now
                        });
                    }
                }
                else
                {
                    // خرید: بدهکار حساب خرید، بستانکار فروشنده
                    radifList.Add(new SanadItem
                    {
                        HesabId = hesabInfo.hesabBedehkar.Id,
                        HesabCodeSnapshot = hesabInfo.hesabBedehkar.Code,
                        HesabTitleSnapshot = hesabInfo.hesabBedehkar.Title,
                        MablaghBedehkar = mablaghAsli,
                        MablaghBestankar = 0,
                        CreatedBy = "   ",
                        CreatedDate = DateTime.Now
                    });
                    // In the purchase layout the debit side is net plus VAT, matching the single
                    // gross credit that follows.
                    if (vat > 0 && hesabInfo.hesabVat != null)
                    {
                        radifList.Add(new SanadItem
                        {
                            HesabId = hesabInfo.hesabVat.Id,
                            HesabCodeSnapshot = hesabInfo.hesabVat.Code,
                            HesabTitleSnapshot = hesabInfo.hesabVat.Title,
                            MablaghBedehkar = mablaghVat,
                            MablaghBestankar = 0,
                            CreatedBy = "ExcelImport2colService",
                            CreatedDate = DateTime.Now
                        });
                    }
                    // The supplier side carries the full gross amount, balancing the net and VAT
                    // debits above.
                    radifList.Add(new SanadItem
                    {
                        HesabId = hesabInfo.hesabBestankar.Id,
                        HesabCodeSnapshot = hesabInfo.hesabBestankar.Code,
                        HesabTitleSnapshot = hesabInfo.hesabBestankar.Title,
                        MablaghBedehkar = 0,
                        MablaghBestankar = mablaghKol,
                        CreatedBy = "ExcelImport2colService",
                        CreatedDate = DateTime.Now
                    });
                }

                // The Shamsi date is rebuilt from the parsed Unix time, so the stored text follows
                // the converter's format rather than the cell's text.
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
                    NoeSanad = NoeSanadEnum.Normal,
                    SourceSystem = SanadSourceSystemEnum.Excel,
                    CreatedBy = "ExcelImport2colService",
                    CreatedDate = DateTime.Now,
                    SanadItems = radifList
                };

                sanadList.Add(sanad);
                // Advanced only after a voucher is added; since any failure throws before this
                // point, the numbers in a batch have no gaps.
                sanadNumberCounter++;
            }

            return sanadList;
        }

        /// <summary>
        /// Tolerant 2col generator: bad rows become warnings and are skipped instead of aborting
        /// the batch. It does not check the financial year range, and it reports progress through
        /// the tuple's percent, step, warning and error slots.
        /// </summary>
        public async Task<List<Sanad>> GenerateSanadListFromExcelData2colWithProgresBar(
            List<ExcelRowData2col> excelData,
            ExcelHesabInfo2col hesabInfo,
            bool isForSales = true,
    IProgress<(int percent, string currentStepMessage, string warningMessage, string errorMessage)> progress = null)
        {
            var sanadList = new List<Sanad>();
            var warnings = new List<string>();

            // Null or empty input is reported in the error slot and yields an empty list, not
            // null.
            if (excelData == null || !excelData.Any())
            {
                progress?.Report((0, null, null, "هیچ داده‌ای برای ساخت سند وجود ندارد."));
                return sanadList;
            }

            var totalRows = excelData.Count;
            progress?.Report((0, $"در حال تبدیل {totalRows} ردیف اکسل به سند حسابداری...", null, null));

            var currentIndex = 0;
            // Voucher numbering starts from the database's next number, as in the strict variant;
            // rows skipped later do not consume a number.
            var sanadNumberCounter = int.Parse(await _sanadService.GenerateNextSanadNumberAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId));

            foreach (var row in excelData)
            {
                currentIndex++;

                try
                {
                    // پارس تاریخ
                    long unixDate;
                    try
                    {
                        unixDate = DateConverter.ConvertPersianDateTimeStringToUnixMilliseconds(row.TarikhSodor);
                    }
                    catch (DateException dex)
                    {
                        // The 1-based row position is used in the message, and the percentage is
                        // still reported so the progress bar keeps moving past skipped rows.
                        var warn = $"خطا در تاریخ '{row.TarikhSodor}' در ردیف {currentIndex}: {dex.Message}";
                        warnings.Add(warn);
                        progress?.Report(((int)((currentIndex * 100.0) / totalRows), null, warn, null));
                        // Skips the rest of the row, including the periodic progress report at the
                        // bottom of the loop.
                        continue;
                    }

                    // محاسبه مبالغ
                    var vat = hesabInfo.vat;
                    var mablaghKol = row.MablaghKol;
                    // Unlike the strict variant, the VAT share is not rounded, so with kol 1000 at
                    // vat 9 it stays 82.5688…, and the net becomes 917.4311…
                    var mablaghVat = vat > 0 && hesabInfo.hesabVat != null ? (mablaghKol * (decimal)vat / (100m + (decimal)vat)) : 0m;
                    // When vat > 0 but no VAT account is set, mablaghVat is 0 here, so the net
                    // still equals mablaghKol.
                    var mablaghAsli = vat > 0 ? (mablaghKol - mablaghVat) : mablaghKol;

                    // ساخت ردیف‌های سند
                    var radifList = new List<SanadItem>();
                    // Same item layout as the strict variant: sales debit the gross and credit net
                    // plus VAT; purchases debit net plus VAT and credit the gross.
                    if (isForSales)
                    {
                        // فروش: بدهکار مشتری، بستانکار حساب فروش
                        radifList.Add(new SanadItem
                        {
                            HesabId = hesabInfo.hesabBedehkar.Id,
                            HesabCodeSnapshot = hesabInfo.hesabBedehkar.Code,
                            HesabTitleSnapshot = hesabInfo.hesabBedehkar.Title,
                            MablaghBedehkar = mablaghKol,
                            MablaghBestankar = 0,
                            CreatedBy = "ExcelImport2colService",
                            CreatedDate = DateTime.Now
                        });
                        radifList.Add(new SanadItem
                        {
                            HesabId = hesabInfo.hesabBestankar.Id,
                            HesabCodeSnapshot = hesabInfo.hesabBestankar.Code,
                            HesabTitleSnapshot = hesabInfo.hesabBestankar.Title,
                            MablaghBedehkar = 0,
                            MablaghBestankar = mablaghAsli,
                            CreatedBy = "ExcelImport2colService",
                            CreatedDate = DateTime.Now
                        });
                        // The VAT item is added only under the same condition that produced a
                        // non-zero mablaghVat.
                        if (vat > 0 && hesabInfo.hesabVat != null)
                        {
                            radifList.Add(new SanadItem
                            {
                                HesabId = hesabInfo.hesabVat.Id,
                                HesabCodeSnapshot = hesabInfo.hesabVat.Code,
                                HesabTitleSnapshot = hesabInfo.hesabVat.Title,
                                MablaghBedehkar = 0,
                                MablaghBestankar = mablaghVat,
                                CreatedBy = "ExcelImport2colService",
                                CreatedDate = DateTime.Now
                            });
                        }
                    }
                    else
                    {
                        // خرید: بدهکار حساب کالا / هزینه، بستانکار تامین‌کننده
                        radifList.Add(new SanadItem
                        {
                            HesabId = hesabInfo.hesabBedehkar.Id,
                            HesabCodeSnapshot = hesabInfo.hesabBedehkar.Code,
                            HesabTitleSnapshot = hesabInfo.hesabBedehkar.Title,
                            MablaghBedehkar = mablaghAsli,
                            MablaghBestankar = 0,
                            CreatedBy = "ExcelImport2colService",
                            CreatedDate = DateTime.Now
                        });
                        // Purchase VAT is a debit, sitting between the net debit and the gross
                        // credit.
                        if (vat > 0 && hesabInfo.hesabVat != null)
                        {
                            radifList.Add(new SanadItem
                            {
                                HesabId = hesabInfo.hesabVat.Id,
                                HesabCodeSnapshot = hesabInfo.hesabVat.Code,
                                HesabTitleSnapshot = hesabInfo.hesabVat.Title,
                                MablaghBedehkar = mablaghVat,
                                MablaghBestankar = 0,
                                CreatedBy = "ExcelImport2colService",
                                CreatedDate = DateTime.Now
                            });
                        }
                        // Gross credit to the supplier side balances the debits above.
                        radifList.Add(new SanadItem
                        {
                            HesabId = hesabInfo.hesabBestankar.Id,
                            HesabCodeSnapshot = hesabInfo.hesabBestankar.Code,
                            HesabTitleSnapshot = hesabInfo.hesabBestankar.Title,
                            MablaghBedehkar = 0,
                            MablaghBestankar = mablaghKol,
                            CreatedBy = "ExcelImport2colService",
                            CreatedDate = DateTime.Now
                        });
                    }

                    // ساخت سند
                    var sanad = new Sanad
                    {
                        ShomareSanad = sanadNumberCounter.ToString("D6"),
                        TarikhSanadUnix = unixDate,
                        TarikhSanadShamsi = row.TarikhSodor,
                        CompanyId = _appState.CurrentCompanyId,
                        FinancialYearId = _appState.CurrentFinancialYearId,
                        Mah = DateConverter.ConvertUnixMsToPersianMah(unixDate),
                        SharhSanad = row.SharhSanad,
                        VaziatSanad = VaziatSanadEnum.Movaghat,
                        NoeSanad = NoeSanadEnum.Normal,
                        SourceSystem = SanadSourceSystemEnum.Excel,
                        CreatedBy = "ExcelImport2colService",
                        CreatedDate = DateTime.Now,
                        SanadItems = radifList
                    };

                    // Counter moves only with a successful voucher, so rows that failed earlier
                    // leave no number gaps.
                    sanadList.Add(sanad);
                    sanadNumberCounter++;

                    // به‌روزرسانی پیشرفت
                    if (currentIndex % 10 == 0 || currentIndex == totalRows)
                    {
                        // Reported every tenth row and on the last row: with 25 rows, at rows 10,
                        // 20 and 25, giving 40, 80 and 100 percent.
                        var percent = (int)((currentIndex * 100.0) / totalRows);
                        progress?.Report((percent, $"در حال ساخت سند {currentIndex} از {totalRows}", null, null));
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure in the row, including a missing account reference in
                    // hesabInfo, becomes a warning, and processing continues with the next row.
                    var warn = $"خطا در پردازش ردیف {currentIndex}: {ex.Message}";
                    warnings.Add(warn);
                    progress?.Report(((int)((currentIndex * 100.0) / totalRows), null, warn, null));
                }
            }

            // گزارش پایان
            progress?.Report((100, "تبدیل اکسل به اسناد با موفقیت پایان یافت.",
                              warnings.Any() ? string.Join("\n", warnings) : null, null));

            // Returns whatever vouchers were built; the final report above uses the same success
            // text even when warnings were collected.
            return sanadList;
        }


        /// <summary>
        /// Reads a 2col file and hands the rows to the strict generator, so a bad date still aborts
        /// the whole import with an exception to the caller.
        /// </summary>
        public async Task<List<Sanad>> MakeSanadFromExcel2colWithProgressBarAsync(
            string filePath,
            ExcelColumnMapping2col mapping,
            ExcelHesabInfo2col _hesabInfo,
            IProgress<(int percent, string currentStepMessage, string warningMessage, string errorMessage)> progress = null,
            bool isFromSales=true)
        {
            // Rejects null, empty and whitespace-only paths before any progress is reported.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("مسیر فایل اکسل معتبر نیست.", nameof(filePath));

            // ---------- مرحله 1: خواندن فایل اکسل ----------
            progress?.Report((0, "در حال بارگذاری از اکسل...", null, null));
            // Forces an asynchronous return so the caller, and the progress update just posted,
            // can run before the synchronous file read starts.
            await Task.Yield();

            // The reader is chosen by the file type in the account info, and the same progress
            // sink is handed to it.
            var excelRows = _hesabInfo.FileType == ImportFileType.Csv
                ? CsvService.ReadCsvFile2colWithProgressBar(filePath, mapping, progress)
                : ReadExcelService.ReadExcelFile2colWithProgressBar(filePath, mapping, true, progress);

            // Unlike the generators, an empty read returns null rather than an empty list, with
            // the reason in the error slot.
            if (excelRows == null || !excelRows.Any())
            {
                progress?.Report((0, null, null, "هیچ داده‌ای برای ساخت سند در فایل اکسل پیدا نشد."));
                return null;
            }

            // ---------- مرحله 2: ساخت سند از داده‌های اکسل ----------
            progress?.Report((50, "در حال تبدیل اکسل به سند...", null, null));
            await Task.Yield();

            // The strict generator reports no progress itself, so the bar jumps from 50 to 100
            // after it returns.
            var sanadList = await GenerateSanadListFromExcelData2col(excelRows, _hesabInfo, isFromSales);

            // ---------- مرحله 3: پایان ----------
            progress?.Report((100, "تبدیل اکسل به سند با موفق انجام شد", null, null));

            return sanadList;
        }

        /// <summary>
        /// Reads a general-layout Excel file, always through the Excel reader, and builds vouchers
        /// for the current company and financial year from app state.
        /// </summary>
        public async Task<List<Sanad>> MakeSanadFromExcelWithProgressBarAsync(
        string filePath,
        ExcelColumnMappingModel mapping,
        List<Hesab> allHesabs,
        IProgress<(int percent, string currentStepMessage, string warningMessage, string errorMessage)> progress = null)
        {
            // Rejects null, empty and whitespace-only paths before any progress is reported.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("مسیر فایل اکسل معتبر نیست.", nameof(filePath));

            // ---------- مرحله 1: خواندن فایل اکسل ----------
            progress?.Report((0, "در حال بارگذاری از اکسل...", null, null));
            await Task.Yield();

            // The reader reports its own progress through the same sink before the 50 percent step
            // below.
            var excelRows = ReadExcelService.ReadExcelFileWithProgressBar(filePath, mapping, true, progress);

            // Checking for empty rows here means the generator's ArgumentException for empty input
            // is not reached through this path; the caller gets null instead.
            if (excelRows == null || !excelRows.Any())
            {
                progress?.Report((0, null, null, "هیچ داده‌ای برای ساخت سند در فایل اکسل پیدا نشد."));
                return null;
            }

            // ---------- مرحله 2: ساخت سند از داده‌های اکسل ----------
            progress?.Report((50, "در حال تبدیل اکسل به سند...", null, null));
            await Task.Yield();

            // Company and financial year come from app state here, while the generator itself
            // takes them as parameters.
            return await GenerateSanadListFromExcelDataWithProgressBar(excelRows, allHesabs, _appState.CurrentCompanyId, _appState.CurrentFinancialYearId, progress);
        }

        /// <summary>
        /// Groups rows into vouchers by runs of equal ShomareSanad values and matches each row to
        /// an account by code. Rejected rows are skipped with a warning, so the result may hold
        /// fewer items than the sheet.
        /// </summary>
        public async Task<List<Sanad>> GenerateSanadListFromExcelDataWithProgressBar(
            List<ExcelRowDataModel> excelRows,
            List<Hesab> allHesabs,
            int companyId,
            int financialYearId,
            IProgress<(int percent, string currentStepMessage, string warningMessage, string errorMessage)> progress = null)
        {
            // Null or empty input throws instead of returning an empty list.
            if (excelRows == null || !excelRows.Any()) throw new ArgumentException("لیست داده‌های اکسل خالی است.");
            var result = new List<Sanad>();

            var warnings = new List<string>();

            // بر اساس شماره سند سیستم، اولین شماره سند بعدی را تولید کن
            string firstSanadNumberInDataBase = await _sanadService.GenerateNextSanadNumberAsync(companyId, financialYearId);
            // Voucher numbers from the sheet are only used for grouping; each new group takes the
            // next number from this counter, starting at the database's next free number.
            int sanadNumberCounterInDataBase = int.Parse(firstSanadNumberInDataBase);


            // Holds the sheet number of the group being filled; starting as null makes the first
            // accepted row open a voucher.
            string currentShomareSanad = null;
            Sanad currentSanad = null;

            int totalRows = excelRows.Count;
            for (int i = 0; i < totalRows; i++)
            {
                var row = excelRows[i];
                try
                {
                    // جلوگیری از ثبت ردیف‌های خالی
                    if ((row.Bed ?? 0m) == 0 && (row.Bes ?? 0m) == 0)
                    {
                        // A row with both amounts missing or zero is rejected; a row with a value
                        // on only one side is kept.
                        warnings.Add($"ردیف {row.RowIndex}: مبلغ بدهکار و بستانکار هر دو صفر است. رد شد.");
                        continue;
                    }

                    // پیدا کردن حساب با کد
                    var hesab = allHesabs.FirstOrDefault(h => h.Code == row.CodeHesab);
                    if (hesab == null)
                    {
                        warnings.Add($"ردیف {row.RowIndex}: حساب با کد '{row.CodeHesab}' یافت نشد. رد شد.");
                        continue;
                    }

                    // Accounts whose CanPost is false are rejected, and the row is skipped.
                    if (!hesab.CanPost)
                    {
                        warnings.Add($"ردیف {row.RowIndex}: حساب '{hesab.Code} - {hesab.Title}' اجازه ثبت سند ندارد. رد شد.");
                        continue;
                    }

                    // در صورت تغییر شماره سند، سند جدید بسازیم
                    if (currentShomareSanad != row.ShomareSanad)
                    {
                        // Date and description are taken from the first accepted row of each
                        // group; later rows' dates are ignored. If parsing fails, the row becomes
                        // a warning, the group number stays unrecorded, and the next row of that
                        // group tries again to open the voucher.
                        long tarikhUnix = DateConverter.ConvertPersianDateTimeStringToUnixMilliseconds(row.Tarikh);
                        currentSanad = new Sanad
                        {
                            ShomareSanad = sanadNumberCounterInDataBase.ToString("D6"),
                            TarikhSanadShamsi = DateConverter.ConvertUnixToPersianDate(tarikhUnix),
                            TarikhSanadUnix = tarikhUnix,
                            SharhSanad = row.Sharh,
                            CompanyId = companyId,
                            FinancialYearId = financialYearId,
                            VaziatSanad = VaziatSanadEnum.Movaghat,
                            NoeSanad = NoeSanadEnum.Normal,
                            SourceSystem = SanadSourceSystemEnum.Excel,
                            CreatedBy = "ExcelImportService",
                            CreatedDate = DateTime.Now,
                            Mah = DateConverter.ConvertUnixMsToPersianMah(tarikhUnix)
                        };
                        // Added to the result before any item is attached, so a voucher stays in
                        // the list even if its later rows all fail.
                        result.Add(currentSanad);

                        currentShomareSanad = row.ShomareSanad;
                        // Incremented only when a voucher is actually opened, so rejected rows do
                        // not consume numbers.
                        sanadNumberCounterInDataBase++;
                    }

                    // ساخت ردیف سند
                    var item = new SanadItem
                    {
                        Sanad = currentSanad,
                        Hesab = hesab,
                        HesabId = hesab.Id,
                        HesabCodeSnapshot = hesab.Code,
                        HesabTitleSnapshot = hesab.Title,
                        SharhRadif = row.Sharh,
                        MablaghBedehkar = row.Bed ?? 0m,
                        MablaghBestankar = row.Bes ?? 0m,
                        RowNumber = row.RowIndex,
                        CreatedBy = "ExcelImportService",
                        CreatedDate = DateTime.Now
                    };

                    currentSanad.SanadItems.Add(item);
                }
                catch (Exception exRow)
                {
                    // Any exception in the row becomes a warning tagged with the sheet row index,
                    // and the loop moves on.
                    warnings.Add($"خطا در ردیف {row.RowIndex}: {exRow.Message}");
                    // Together with the continues inside the try, this skips the progress report
                    // below, so a multiple of ten that lands on a rejected row reports nothing.
                    continue;
                }

                // به‌روزرسانی پیشرفت هر ۱۰ ردیف یا آخرین ردیف
                if ((i + 1) % 10 == 0 || i == totalRows - 1)
                {
                    // Uses the loop position, not the sheet row index: row 10 of 40 gives 25
                    // percent.
                    int percent = (int)((i + 1) * 100.0 / totalRows);
                    progress?.Report((percent, $"در حال پردازش ردیف {i + 1} از {totalRows}", null, null));
                }

            }

            // ---------- بررسی تراز سند ها قبل از ذخیره ----------
            foreach (var sanad in result)
            {
                // Vouchers whose Ekhtelaf is non-zero only produce a warning; they are still
                // returned.
                if (sanad.Ekhtelaf != 0)
                {
                    warnings.Add($"سند شماره {sanad.ShomareSanad} تراز نیست. اختلاف: {sanad.Ekhtelaf}");
                }
            }

            // ---------- مرحله نهایی گزارش ----------
            if (warnings.Any())
            {
                // All warnings are joined with newlines into a single warning message; the error
                // slot is not used.
                progress?.Report((100, "پایان پردازش اکسل با هشدارها.", string.Join("\n", warnings), null));
            }
            else
            {
                progress?.Report((100, "پایان پردازش اکسل بدون هشدار.", null, null));
            }

            // Returns every opened voucher, including unbalanced ones, numbered without gaps from
            // the database's next number.
            return result;
        }



    }
}
