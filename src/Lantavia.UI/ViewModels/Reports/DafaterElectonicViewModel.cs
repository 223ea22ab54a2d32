/*
 * Drives a WPF report screen that exports voucher lines (SanadItem rows) for the current company
 * and financial year within a date range. It can export either through injected export services or
 * through its own query-and-write methods. InitializeAsync must run first: it loads CurrentCompany
 * and CurrentFinancialYear from the application state and seeds the date range from that year, and
 * every export command reads those values. The in-class export path queries voucher lines with
 * their account chain, refuses to write anything if a line lacks a Kol or Moein ancestor, then
 * writes a semicolon-separated CSV or a single-sheet workbook with the same nine columns. Later
 * changes to the state's company or year are picked up through a PropertyChanged subscription.
 */
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lantavia.Business.Services.UI;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.ViewModels.Reports.Dafater;
using Lantavia.UI.Views.Reports;

namespace Lantavia.UI.ViewModels.Reports
{
    public class DafaterElectonicViewModel : NotifyDataErrorBase
    {
        #region import


        private readonly IUnitOfWork _unitOfWork;
        private readonly IServiceProvider _serviceProvider;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;
        private readonly IExcelExportService _excelExportService;
        private readonly IFileSystemService _fileSystemService;
        private readonly IExcelExportTajmiServiceNew _excelExportTajmiService;
        #endregion

        #region Constructure

        /// <summary>
        /// Leaves every service null and does not call SetCommands, so all four command properties
        /// stay null when this constructor is used.
        /// </summary>
        public DafaterElectonicViewModel() { }
        public DafaterElectonicViewModel(IUnitOfWork unitOfWork,
             IServiceProvider serviceProvider,
             IApplicationStateService appState,
             IFinancialYearService financialYearService,
             IMyCompanyService companyService,
             IExcelExportService excelExportService,
            IFileSystemService fileSystemService,
            IExcelExportTajmiServiceNew excelExportTajmiService)
        {
            _serviceProvider = serviceProvider;
            _unitOfWork = unitOfWork;
            _appState = appState;
            _financialYearService = financialYearService;
            _companyService = companyService;
            _excelExportService = excelExportService;
            _fileSystemService = fileSystemService;
            _excelExportTajmiService = excelExportTajmiService;
            // Commands are created only here, so only instances built through this constructor
            // have working commands.
            SetCommands();
        }


        private void SetCommands()
        {
            // Each export command runs the same sequence. It checks dates, opens a save dialog (an
            // empty path means the user cancelled), calls the service with the current company id,
            // financial year id and date range, then asks whether to open the folder.
            // CurrentCompany and CurrentFinancialYear are dereferenced, so InitializeAsync must
            // have completed first.
            ExportToCsvCommand = new RelayCommand(async () =>
            {
                // When validation fails, only the warning from ShowMessage appears; no dialog
                // opens and no export runs.
                if (!DateValidationManager.EnsureValidDate())
                {
                    ShowMessage();
                    return;
                }

                var filePath = GetSaveFilePath("CSV Files (*.csv)|*.csv");
                if (string.IsNullOrEmpty(filePath)) return;

                try
                {
                    var savedFilePath = await _excelExportService.ExportToCsvAsync(
                        filePath, CurrentCompany.Id, CurrentFinancialYear.Id,
                        StartDateUnixMs, EndDateUnixMs);

                    // The folder that gets opened comes from the path the service returns, not
                    // from the path picked in the dialog.
                    var result = MessageBox.Show("فایل با موفقیت ایجاد شد. آیا پوشه فایل باز شود؟",
                        "موفقیت", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        _fileSystemService.OpenContainingFolderAndSelectFile(savedFilePath);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the service ends here and only its message is shown.
                    CMessageBox.Show(ex.Message, "خطا در خروجی csv", CMessageBoxButton.OK, "E");

                }
            });

            // Same flow as the CSV command, but the service writes a workbook and errors go
            // through CustomMessageBox.
            ExportToExcelCommand = new RelayCommand(async () =>
            {
                if (!DateValidationManager.EnsureValidDate())
                {
                    ShowMessage();
                    return;
                }

                var filePath = GetSaveFilePath("Excel Files (*.xlsx)|*.xlsx");
                if (string.IsNullOrEmpty(filePath)) return;

                try
                {
                    var savedFilePath = await _excelExportService.ExportToExcelAsync(
                        filePath, CurrentCompany.Id, CurrentFinancialYear.Id,
                        StartDateUnixMs, EndDateUnixMs);

                    var result = MessageBox.Show("فایل با موفقیت ایجاد شد. آیا پوشه فایل باز شود؟",
                        "موفقیت", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        _fileSystemService.OpenContainingFolderAndSelectFile(savedFilePath);
                    }
                }
                catch (Exception ex)
                {
                    CustomMessageBox.ShowDialog(ex.Message, "خطا در خروجی اکسل", "E");
                }
            });

            // Same flow again, delegating to the separate Tajmi export service with the same
            // arguments.
            ExportToExcelTajmiCommand = new RelayCommand(async () =>
            {
                if (!DateValidationManager.EnsureValidDate())
                {
                    ShowMessage();
                    return;
                }

                var filePath = GetSaveFilePath("Excel Files (*.xlsx)|*.xlsx");
                if (string.IsNullOrEmpty(filePath)) return;

                try
                {
                    var savedFilePath = await _excelExportTajmiService.ExportToExcelTajmiAsync(
                        filePath, CurrentCompany.Id, CurrentFinancialYear.Id,
                        StartDateUnixMs, EndDateUnixMs);

                    var result = MessageBox.Show("فایل با موفقیت ایجاد شد. آیا پوشه فایل باز شود؟",
                        "موفقیت", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        _fileSystemService.OpenContainingFolderAndSelectFile(savedFilePath);
                    }
                }
                catch (Exception ex)
                {
                    CustomMessageBox.ShowDialog(ex.Message, "خطا در خروجی اکسل", "E");
                }
            });

            // ShowReport is synchronous, so this command needs no async lambda.
            ShowReportCommand = new RelayCommand(ShowReport);
        }



        /// <summary>
        /// SetAppStateAsync must finish before SetDateTime, which reads CurrentFinancialYear. If
        /// that lookup returned null, SetDateTime would throw a NullReferenceException.
        /// </summary>
        public async Task InitializeAsync()
        {
            await SetAppStateAsync();
            SetDateTime();
        }

        private void SetDateTime()
        {
            // The default range is the whole financial year, copied without conversion from
            // StartDateUnix and EndDateUnix.
            StartDateUnixMs = CurrentFinancialYear.StartDateUnix;
            EndDateUnixMs = CurrentFinancialYear.EndDateUnix;
        }

        private async Task SetAppStateAsync()
        {
            CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId);
            CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);

            // Removing the handler before adding it keeps a single subscription when
            // InitializeAsync runs more than once. Each state change then triggers one reload
            // rather than several.
            _appState.PropertyChanged -= AppState_PropertyChanged;
            _appState.PropertyChanged += AppState_PropertyChanged;
        }

        private void ShowReport()
        {
            // The resolved view model receives the current range before its data is loaded.
            var ReportVM = _serviceProvider.GetRequiredService<ShowElectonicDafaterViewModel>();

            ReportVM.FromDateUnixMs = StartDateUnixMs;
            ReportVM.ToDateUnixMs = EndDateUnixMs;

            
            var window= new ShowElectonicDafaterWindow(ReportVM);
            // LoadDataAsync is not awaited, so ShowDialog opens the window immediately and the
            // data arrives while it is already displayed.
            ReportVM.LoadDataAsync();
            window.ShowDialog();
        }

        private void ShowMessage()
        {
            // The RightAlign and RtlReading options lay the Persian text out right to left.
            MessageBox.Show("اعتبارسنجی نرم‌افزار با موفقیت انجام نشد؛ در نتیجه امکان دریافت گزارش وجود ندارد.",
            "خطای اعتبارسنجی",
            MessageBoxButton.OK,
            MessageBoxImage.Warning,
            MessageBoxResult.OK,
            MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
        }
        /// <summary>
        /// Returns the chosen full path, or string.Empty when the dialog is cancelled, which the
        /// commands treat as a signal to stop.
        /// </summary>
        private string GetSaveFilePath(string filter)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = filter,
                DefaultExt = ".csv",
                AddExtension = true
            };

            // With a main window present, the dialog starts in C:\ and RestoreDirectory restores
            // the working directory afterwards; otherwise it opens with default settings. In both
            // cases ShowDialog is called without an explicit owner.
            var mainWindow = Application.Current.MainWindow;
            if (mainWindow != null)
            {
                saveFileDialog.InitialDirectory = @"C:\";
                saveFileDialog.RestoreDirectory = true;
                return saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : string.Empty;
            }

            return saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : string.Empty;
        }

        #endregion

        #region Properties

        private long _startDate;
        /// <summary>
        /// This range bound is passed unchanged to the export services and the report view model.
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public long StartDateUnixMs
        {
            get { return _startDate; }
            set
            {
                _startDate = value; OnPropertyChanged(nameof(StartDateUnixMs));
            }
        }

        private long _endDate;
        public long EndDateUnixMs
        {
            get { return _endDate; }
            set
            {
                _endDate = value; OnPropertyChanged(nameof(EndDateUnixMs));

            }
        }

        private FinancialYear _currentFinancialYear;
        /// <summary>
        /// Null until InitializeAsync loads it; it is reloaded whenever the application state's
        /// year id changes.
        /// </summary>
        public FinancialYear CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }

        private MyCompany _currentCompany;
        public MyCompany CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }

        #endregion

        #region Commands
        public ICommand ExportToCsvCommand { get; private set; }

        public ICommand ExportToExcelCommand { get; private set; }

        public ICommand ShowReportCommand { get; private set; }
        public ICommand ExportToExcelTajmiCommand { get; private set; }

       

        /// <summary>
        /// Queries the data itself rather than using a service, and reads the company and year ids
        /// from the application state instead of from CurrentCompany and CurrentFinancialYear. All
        /// outcomes, including failures, are reported through message boxes, and nothing is thrown
        /// to the caller.
        /// </summary>
        public async Task ExportToCsvAsync(string filePath, long fromDate, long toDate)
        {
            try
            {
                // دریافت اطلاعات از دیتابیس
                var companyId = _appState.CurrentCompanyId;
                var financialYearId = _appState.CurrentFinancialYearId;

                // The date range is inclusive at both ends and results are ordered by
                // ShomareSanad. The include chain loads each line's account plus three
                // ParentAccount levels, so FindAncestorByLevel sees at most four accounts per
                // line. AsNoTracking keeps the results out of the change tracker.
                var lines = await _unitOfWork.SanadItems.Query(false)
                    .AsNoTracking()
                    .Include(r => r.Sanad)
                    .Include(r => r.Hesab)
                        .ThenInclude(h => h.ParentAccount)
                            .ThenInclude(p => p.ParentAccount)
                                .ThenInclude(pp => pp.ParentAccount)
                    .Where(r => r.Sanad.CompanyId == companyId &&
                                r.Sanad.FinancialYearId == financialYearId &&
                                r.Sanad.TarikhSanadUnix >= fromDate &&
                                r.Sanad.TarikhSanadUnix <= toDate)
                    .OrderBy(r => r.Sanad.ShomareSanad)
                    .ToListAsync();

                // اعتبارسنجی
                if (!lines.Any())
                {
                    // An empty result stops here without creating a file.
                    MessageBox.Show("هیچ داده‌ای برای بازه تاریخی انتخاب‌شده یافت نشد.", "اطلاع", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Every line is checked before anything is written, so a single bad line blocks
                // the whole export.
                var errorMessages = new List<string>();

                foreach (var r in lines)
                {
                    var hesab = r.Hesab;
                    var sanad = r.Sanad;

                    // Lines missing their account or voucher are reported by id and skipped. The
                    // level lookups and the voucher number would otherwise dereference null.
                    if (hesab == null || sanad == null)
                    {
                        errorMessages.Add($"ردیف بدون اطلاعات حساب یا سند (SanadItemId={r.Id})");
                        continue;
                    }

                    // Both a Kol and a Moein account must appear in the account's chain, the
                    // account itself included; missing either one counts as an error.
                    var kol = FindAncestorByLevel(hesab, HesabLevel.Kol);
                    var moein = FindAncestorByLevel(hesab, HesabLevel.Moein);

                    if (kol == null || moein == null)
                    {
                        errorMessages.Add($"سند شماره {sanad.ShomareSanad} - حساب '{hesab.Code}' فاقد حساب کل یا معین معتبر است.");
                    }
                }

                if (errorMessages.Any())
                {
                    // At most ten errors are listed. For example, 13 errors produce a count line
                    // showing 13, the first ten messages, and a final line noting 3 more.
                    string message = $"تعداد خطاها: {errorMessages.Count}{Environment.NewLine}" +
                        string.Join(Environment.NewLine, errorMessages.Take(10));
                    if (errorMessages.Count > 10)
                        message += $"{Environment.NewLine}... و {errorMessages.Count - 10} خطا دیگر";

                    MessageBox.Show(message, "خطا در داده‌ها", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // تولید CSV
                string csvContent = GenerateCsvContent02(lines, ExportHeaders02);

                // ذخیره فایل
                await Task.Run(() =>
                {
                    // The write runs on a thread-pool thread so the UI thread stays responsive.
                    // Encoding.UTF8 emits a byte order mark at the start of the file.
                    File.WriteAllText(filePath, csvContent, Encoding.UTF8);
                });

                MessageBox.Show("✅ فایل CSV با موفقیت ذخیره شد.", "موفقیت", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در اکسپورت CSV:\n" + ex.Message, "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }



        /// <summary>
        /// Uses the same query and validation as ExportToCsvAsync; only the output step differs.
        /// </summary>
        public async Task ExportToExcelAsync(string filePath, long fromDate, long toDate)
        {
            try
            {
                // دریافت اطلاعات از دیتابیس
                var companyId = _appState.CurrentCompanyId;
                var financialYearId = _appState.CurrentFinancialYearId;

                var lines = await _unitOfWork.SanadItems.Query(false)
                    .AsNoTracking()
                    .Include(r => r.Sanad)
                    .Include(r => r.Hesab)
                        .ThenInclude(h => h.ParentAccount)
                            .ThenInclude(p => p.ParentAccount)
                                .ThenInclude(pp => pp.ParentAccount)
                    .Where(r => r.Sanad.CompanyId == companyId &&
                                r.Sanad.FinancialYearId == financialYearId &&
                                r.Sanad.TarikhSanadUnix >= fromDate &&
                                r.Sanad.TarikhSanadUnix <= toDate)
                    .OrderBy(r => r.Sanad.ShomareSanad)
                    .ToListAsync();

                // اعتبارسنجی
                if (!lines.Any())
                {
                    MessageBox.Show("هیچ داده‌ای برای بازه تاریخی انتخاب‌شده یافت نشد.", "اطلاع", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var errorMessages = new List<string>();

                foreach (var r in lines)
                {
                    if (r.Hesab == null || r.Sanad == null)
                    {
                        errorMessages.Add($"ردیف بدون اطلاعات حساب یا سند (SanadItemId={r.Id})");
                        continue;
                    }

                    var kol = FindAncestorByLevel(r.Hesab, HesabLevel.Kol);
                    var moein = FindAncestorByLevel(r.Hesab, HesabLevel.Moein);

                    if (kol == null || moein == null)
                    {
                        errorMessages.Add($"سند شماره {r.Sanad.ShomareSanad} - حساب '{r.Hesab.Code}' فاقد حساب کل یا معین معتبر است.");
                    }
                }

                if (errorMessages.Any())
                {
                    string message = $"تعداد خطاها: {errorMessages.Count}{Environment.NewLine}" +
                        string.Join(Environment.NewLine, errorMessages.Take(10));
                    if (errorMessages.Count > 10)
                        message += $"{Environment.NewLine}... و {errorMessages.Count - 10} خطا دیگر";

                    MessageBox.Show(message, "خطا در داده‌ها", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // تولید اکسل
                using (var wb = new XLWorkbook())
                {
                    // The workbook holds one sheet. Because the save is awaited inside the using
                    // block, the workbook is disposed only after SaveAs has finished.
                    var ws = wb.Worksheets.Add("گزارش گردش حساب");
                    FillExcelWorksheet02(ws, lines, ExportHeaders02);

                    // ذخیره فایل
                    await Task.Run(() =>
                    {
                        wb.SaveAs(filePath);
                    });
                }

                MessageBox.Show("✅ فایل Excel با موفقیت ذخیره شد.", "موفقیت", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در ایجاد فایل Excel:\n" + ex.Message, "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
       
        /// <summary>
        /// Static and independent of instance state, yet it shows an informational message every
        /// time it is called, before any text is built. The header and each row are joined with
        /// ';', and AppendLine ends every line with Environment.NewLine.
        /// </summary>
        public static string GenerateCsvContent02(IEnumerable<SanadItem> lines, string[] headers)
        {
            CMessageBox.Show("در سامانه دفاتر تجاری؛ لطفاً از سیمی‌کالن (;) به عنوان جداکننده استفاده کنید.", "", CMessageBoxButton.OK, "I");
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(";", headers));

            foreach (var r in lines)
            {
                var hesab = r.Hesab;
                var kol = FindAncestorByLevel(hesab, HesabLevel.Kol);
                var moein = FindAncestorByLevel(hesab, HesabLevel.Moein);
                var sanad = r.Sanad;

                // Sanad and Hesab are dereferenced without checks; the callers' validation rejects
                // lines where either is null.
                var shamsiDate = DateConverter.ConvertUnixToPersianDate(sanad.TarikhSanadUnix);

                // Fields are written in the same order as the headers, and a missing Kol or Moein
                // becomes an empty field. Only the description is wrapped in double quotes, so a
                // semicolon inside it stays in one field for readers that honour quoting. Amounts
                // use the invariant culture, so the decimal separator is '.' whatever the
                // machine's culture.
                var row = string.Join(";", new[]
                {
                    sanad.ShomareSanad,
                    shamsiDate,
                    kol?.Code ?? "",
                    kol?.Title ?? "",
                    moein?.Code ?? "",
                    moein?.Title ?? "",
                     "\"" + sanad.SharhSanad + "\"",
                     r.MablaghBedehkar.ToString(System.Globalization.CultureInfo.InvariantCulture),
                     r.MablaghBestankar.ToString(System.Globalization.CultureInfo.InvariantCulture),

                });

                sb.AppendLine(row);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Row 1 holds the headers and data starts at row 2, one row per line in input order.
        /// Columns 1 to 9 follow the header order.
        /// </summary>
        public void FillExcelWorksheet02(IXLWorksheet ws, IEnumerable<SanadItem> lines, string[] headers)
        {
            // نوشتن هدر
            for (int i = 0; i < headers.Length; i++)
            {
                ws.Cell(1, i + 1).Value = headers[i];
            }

            int row = 2;

            foreach (var r in lines)
            {
                var hesab = r.Hesab;
                var kol = FindAncestorByLevel(hesab, HesabLevel.Kol);
                var moein = FindAncestorByLevel(hesab, HesabLevel.Moein);
                var sanad = r.Sanad;

                var shamsiDate = DateConverter.ConvertUnixToPersianDate(sanad.TarikhSanadUnix);

                ws.Cell(row, 1).Value = sanad.ShomareSanad;
                ws.Cell(row, 2).Value = shamsiDate;
                ws.Cell(row, 3).Value = kol?.Code ?? "";
                ws.Cell(row, 4).Value = kol?.Title ?? "";
                ws.Cell(row, 5).Value = moein?.Code ?? "";
                ws.Cell(row, 6).Value = moein?.Title ?? "";
                ws.Cell(row, 7).Value = sanad.SharhSanad;
                // Only positive amounts are written, rounded to a whole number and stored as a
                // string. For example, 1250.6 becomes "1251", while zero or a negative value
                // leaves the cell empty.
                ws.Cell(row, 8).Value = r.MablaghBedehkar > 0
                   ? r.MablaghBedehkar.ToString("0", System.Globalization.CultureInfo.InvariantCulture)
                   : "";

                ws.Cell(row, 9).Value = r.MablaghBestankar > 0
                    ? r.MablaghBestankar.ToString("0", System.Globalization.CultureInfo.InvariantCulture)
                    : "";

                row++;
            }
        }


        /// <summary>
        /// Shared by both exports. Its order must match the column order written by
        /// GenerateCsvContent02 and FillExcelWorksheet02, since neither maps values by name.
        /// </summary>
        private static readonly string[] ExportHeaders02 = new[]
        {
            "ردیف", "تاریخ", "کد حساب کل", "عنوان حساب کل", "کد حساب معین", "عنوان حساب معین",
            "شرح", "مبلغ بدهکار (ریال)", "مبلغ بستانکار (ریال)"
        };


        // تابع برای پیدا کردن سطح خاص
        private static Hesab FindAncestorByLevel(Hesab hesab, HesabLevel targetLevel)
        {
            // The walk starts with the account itself, so an account already at targetLevel is
            // returned as is. Otherwise it climbs ParentAccount until it finds a match or reaches
            // the end of the loaded chain, and returns null if nothing matches.
            var current = hesab;

            while (current != null)
            {
                if (current.Level == targetLevel)
                    return current;

                current = current.ParentAccount;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// async void is required by the event signature, so this try/catch is the only place a
        /// failed lookup can be reported. nameof on the member yields "CurrentCompanyId", the same
        /// name as the interface property. Any other property name is ignored.
        /// </summary>
        private async void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(_appState.CurrentCompanyId))
                {
                    CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId);

                }
                else if (e.PropertyName == nameof(IApplicationStateService.CurrentFinancialYearId))
                {
                    CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);
                
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }
    }
}
