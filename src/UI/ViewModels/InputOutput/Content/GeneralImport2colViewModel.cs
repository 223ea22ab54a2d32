/*
 * Backs a WPF screen that turns an Excel file into a list built by IExcelToDocumentService from
 * two chosen Hesab entries, an optional VAT Hesab and a VAT rate. The user picks a file, and its
 * header row fills ExcelHeaderList. The user then maps the date, total-amount and optional
 * description columns. ShowReadDataWithProgressBarAsync validates these choices against the
 * current company and financial year, runs the service on a worker thread while streaming progress
 * lines into ProgressMessages, and opens InputSanadHaWindow with the result. Company and year come
 * from IApplicationStateService and are reloaded when it reports a change, while Initialize must
 * be awaited separately to fill AllAccounts.
 */
using ClosedXML.Excel;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Excel;
using Lantavia.Core.Models.General;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.Excel;
using Lantavia.UI.Views.InputOutput.Content;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Lantavia.UI.ViewModels.InputOutput.Content
{
    /// <summary>
    /// Every bound property below goes through the base class's SetProperty, and all state is read
    /// back by ShowReadDataWithProgressBarAsync when the import runs.
    /// </summary>
    public class GeneralImport2colViewModel : NotifyDataErrorBase
    {
        /// <summary>
        /// Used both to query Hesabs and as the unit of work handed to InputSanadHaWindow, so the
        /// review window shares it with this view model.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// True only while LoadExcelHeadersAsync is awaiting the header read.
        /// </summary>
        bool _isLoadingHeaders = false;
        /// <summary>
        /// Passed unchanged as the last argument to the conversion service.
        /// </summary>
        bool _isForSales = false;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        public ObservableCollection<ProgressMessage> ProgressMessages { get; } = new ObservableCollection<ProgressMessage>();

        /// <summary>
        /// Stores no services and creates no commands, so only the other constructor yields an
        /// instance whose commands and methods can run.
        /// </summary>
        public GeneralImport2colViewModel()
        {
            
        }
        /// <summary>
        /// Starts SetAppState without awaiting it, so CurrentCompany and CurrentFinancialYear stay
        /// null until those lookups finish; the import command checks for that before using them.
        /// </summary>
        public GeneralImport2colViewModel(IUnitOfWork unitOfWork,IApplicationStateService appState,IFinancialYearService financialYearService,
            IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;
            SelectExcelFileCommand = new RelayCommand(SelectExcelFile);
            ShowReadDataCommand = new AsyncRelayCommand(ShowReadDataWithProgressBarAsync);
            SetAppState();

        }


        string _excelFilePath;
        Hesab _selectedHesabBedehkar;
        Hesab _selectedHesabBestankar;
        Hesab _selectedHesabVat;
        string _selectedmablaghKolExcelColumn;
        string _selectedTarikhExcelColumn;
        /// <summary>
        /// Raw text of the VAT rate as typed; it is parsed only when the import runs, so invalid
        /// text is accepted here and rejected there.
        /// </summary>
        string _selectedVat;
        string _selectedSharhExcelColumn;
        FinancialYear _currentFinancialYear;
        MyCompany _currentCompany;
        int _progressValue;
        string _progressText;
        ObservableCollection<Hesab> _allAccounts;
        public ObservableCollection<string> _excelHeaderList=new ObservableCollection<string>();

        public ICommand SelectExcelFileCommand { get; }
        public ICommand ChoicePathCommand { get; }
        public ICommand ShowReadDataCommand { get; }

        public ObservableCollection<string> ExcelHeaderList
        {
            get => _excelHeaderList;
            set => SetProperty(ref _excelHeaderList, value);
        }
        public bool IsLoadingHeaders
        {
            get => _isLoadingHeaders;
            set => SetProperty(ref _isLoadingHeaders, value);
        }
        public bool IsForSales
        {
            get => _isForSales;
            set => SetProperty(ref _isForSales, value);
        }

        public string ExcelFilePath
        {
            get => _excelFilePath;
            set => SetProperty(ref _excelFilePath, value);
        }
        public Hesab SelectedHesabBedehkar
        {
            get => _selectedHesabBedehkar;
            set => SetProperty(ref _selectedHesabBedehkar, value);
        }

        public Hesab SelectedHesabBestankar
        {
            get => _selectedHesabBestankar;
            set => SetProperty(ref _selectedHesabBestankar, value);
        }

        public Hesab SelectedHesabVat
        {
            get => _selectedHesabVat;
            set => SetProperty(ref _selectedHesabVat, value);
        }
        public string SelectedmablaghKolExcelColumn
        {
            get => _selectedmablaghKolExcelColumn;
            set => SetProperty(ref _selectedmablaghKolExcelColumn, value);
        }
        public string SelectedTarikhExcelColumn
        {
            get => _selectedTarikhExcelColumn;
            set => SetProperty(ref _selectedTarikhExcelColumn, value);
        }
        public string SelectedVat
        {
            get => _selectedVat;
            set => SetProperty(ref _selectedVat, value);
        }
        public string SelectedSharhExcelColumn
        {
            get => _selectedSharhExcelColumn;
            set => SetProperty(ref _selectedSharhExcelColumn, value);
        }
        public FinancialYear CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }
        public MyCompany CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }
        public int ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        public string ProgressText
        {
            get => _progressText;
            set => SetProperty(ref _progressText, value);
        }

        public ObservableCollection<Hesab> AllAccounts
        {
            get => _allAccounts;
            set => SetProperty(ref _allAccounts, value);
        }

        /// <summary>
        /// The caller has to await this after construction; AllAccounts stays null until then, and
        /// becomes an empty collection when LoadAllHesabs finds nothing.
        /// </summary>
        public async Task Initialize()
        {
            // بگیر حساب‌های قابل ثبت سند
            var allHesabs = await LoadAllHesabs();
            AllAccounts = new ObservableCollection<Hesab>(allHesabs);
        }

        /// <summary>
        /// Matches a Hesab whose Title or Code contains the text anywhere, ignoring case, so "ban"
        /// matches Title "Bank". Blank text matches every Hesab, and any object that is not a Hesab
        /// matches none.
        /// </summary>
        private bool FilterHesab(object obj, string text)
        {
            if (!(obj is Hesab h))
                return false;

            if (string.IsNullOrWhiteSpace(text))
                return true;

            return (h.Title != null && h.Title.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                || (h.Code != null && h.Code.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Reads the ids straight from _appState rather than from CurrentCompany, so it does not
        /// depend on SetAppState having finished. Only Hesabs of that company and year that are
        /// both active and CanPost are returned, ordered by FullPath.
        /// </summary>
        private async Task<List<Hesab>> LoadAllHesabs()
        {
            int companyId = _appState.CurrentCompanyId;
            int financialYearId = _appState.CurrentFinancialYearId;

            var accounts = await _unitOfWork.Hesabs
                .Query()
                .Where(h =>
                    h.CompanyId == companyId &&
                    h.FinancialYearId == financialYearId &&
                    h.IsActive &&
                    h.CanPost
                )
                .OrderBy(h => h.FullPath)
                .ToListAsync();
            // An empty result shows a warning and returns a new empty list, so callers always get
            // a non-null list.
            if (accounts == null || !accounts.Any())
            {
                CustomMessageBox.Show(
                    "برای شرکت و سال مالی انتخاب‌شده هنوز هیچ حسابی تعریف نشده است.\n" +
                    "لطفاً از طریق «مدیریت حساب‌ها» اقدام به تعریف حساب نمایید.\n" +
                    "توجه داشته باشید برای حساب‌هایی که می‌خواهید سند روی آن‌ها ثبت شود، گزینه‌ی «قابل ثبت سند» را فعال کنید.  ",
                    "عدم وجود حساب",
                    "W"
                );
                return new List<Hesab>();
            }
            return accounts;
        }

        /// <summary>
        /// async void so it can serve as the RelayCommand action; LoadExcelHeadersAsync catches its
        /// own read errors. Cancelling the dialog leaves ExcelFilePath and the header list as they
        /// were.
        /// </summary>
        async void SelectExcelFile()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "Excel Files (*.xlsx;*.xls)|*.xlsx;*.xls",
                Title = "انتخاب فایل اکسل فروش",
                InitialDirectory = string.Empty
            };

            // ShowDialog returns bool?, and only an explicit true counts; closing or cancelling
            // the dialog does not load anything.
            if (dlg.ShowDialog(Application.Current.MainWindow) == true)
            {
                ExcelFilePath = dlg.FileName;
                OnPropertyChanged(nameof(ExcelFilePath));
                await LoadExcelHeadersAsync(ExcelFilePath);
            }
        }

        private void LoadExcelHeaders(string filePath)
        {
            try
            {
                var headers = ReadExcelService.GetExcelHeaders(filePath);
                ExcelHeaderList = new ObservableCollection<string>(headers);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "خطا در خواندن اکسل", "E");
            }
        }

        /// <summary>
        /// Clears the existing collection first so headers from a previous file disappear while
        /// loading. If the read throws, the error is shown and the list stays empty. A successful
        /// read replaces the collection instance instead of refilling it.
        /// </summary>
        private async Task LoadExcelHeadersAsync(string filePath)
        {
            try
            {
                IsLoadingHeaders = true;
                ExcelHeaderList.Clear();
                var headers = await ReadExcelService.GetExcelHeadersAsync(filePath);
                ExcelHeaderList = new ObservableCollection<string>(headers);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "خطا در خواندن اکسل", "E");
            }
            finally
            {
                // Reset in finally so the loading flag is cleared on failure as well as on
                // success.
                IsLoadingHeaders = false;
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first one that fails, showing a single
        /// message. Only after all of them pass and the user confirms company and year does it
        /// build the mapping and call the service.
        /// </summary>
        async Task ShowReadDataWithProgressBarAsync()
        {
            if (string.IsNullOrWhiteSpace(ExcelFilePath))
            {
                CMessageBox.Show("ابتدا مسیر فایل اکسل را انتخاب کنید.", "", CMessageBoxButton.OK, "I");
                return;
            }

            // Checks both the id and the loaded entity, because the id can be set while
            // SetAppState's lookup is still pending or has failed.
            if (_appState.CurrentCompanyId <= 0 || CurrentCompany == null)
            {
                CMessageBox.Show(
                    "شما هنوز هیچ شرکتی و سال مالی در نرم‌افزار تعریف نکرده‌اید.\n" +
                    "لطفاً ابتدا در بخش «شرکت‌های من» یک شرکت ایجاد کنید و سپس در بخش «مدیریت سال‌های مالی»، سال مالی مربوطه را تعریف نمایید.",
                    "راهنما",
                    CMessageBoxButton.OK,
                    "I");
                return;
            }

            if (_appState.CurrentFinancialYearId <= 0 || CurrentFinancialYear == null)
            {
                CMessageBox.Show(
                    $"برای شرکت «{CurrentCompany.Name}» هنوز سال مالی ثبت نشده است.\n" +
                    "لطفاً در بخش «مدیریت سال‌های مالی» یک سال مالی ایجاد و آن را به‌عنوان پیش‌فرض تنظیم نمایید.",
                    "راهنما",
                    CMessageBoxButton.OK,
                    "I");
                return;
            }

            // Stays 0 when SelectedVat is null or empty, which means no VAT.
            double vatValue = 0;
            // Catches text made only of spaces, such as "  ". It is not empty but is blank, so it
            // would skip the parse below and silently mean 0.
            if (!string.IsNullOrEmpty(SelectedVat) && string.IsNullOrWhiteSpace(SelectedVat))
            {
                CMessageBox.Show("برای خالی کردن نرخ ارزش افزوده، از علامت × داخل کادر ورودی استفاده کنید.",
                    "", CMessageBoxButton.OK, "I");
                return;
            }
            // AllowDecimalPoint with InvariantCulture accepts "10" and "9.5". It rejects "9,5",
            // "-5" and padded text such as " 10", since that style allows no sign and no white
            // space.
            if (!string.IsNullOrWhiteSpace(SelectedVat) &&
                !double.TryParse(
                    SelectedVat, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out
                    vatValue))
            {
                CMessageBox.Show("نرخ ارزش افزوده را به فرمت عددی صحیح وارد کنید.\nمثال: 10.", "",
                    CMessageBoxButton.OK, "I");
                return;
            }

            if (SelectedHesabBedehkar == null)
            {
                CMessageBox.Show("لطفاً حساب بدهکار را انتخاب کنید.", "",
                    CMessageBoxButton.OK, "I");
                return;
            }
            if (SelectedHesabBestankar == null)
            {
                CMessageBox.Show("لطفاً حساب بستانکار را انتخاب کنید.", "",
                    CMessageBoxButton.OK, "I");
                return;
            }

            // Negative rates never parse, so vatValue is 0 or positive here. These two checks
            // require a VAT Hesab exactly when the rate is above 0: rate 9 with no VAT Hesab
            // stops, and rate 0 with one also stops.
            if (vatValue > 0 && SelectedHesabVat == null)
            {
                CMessageBox.Show("با توجه به اینکه نرخ ارزش افزوده وارد شده است، لطفاً حساب مالیات بر ارزش افزوده را نیز انتخاب کنید.", "", CMessageBoxButton.OK, "I");
                return;
            }

            if (vatValue == 0 && SelectedHesabVat != null)
            {
                CMessageBox.Show("نرخ ارزش افزوده صفر است، لطفاً حساب مالیات بر ارزش افزوده را خالی بگذارید یا نرخ رااصلاح کنید.", "", CMessageBoxButton.OK, "I");
                return;
            }

            // Date and total-amount columns are required. The description column is not checked
            // and may go into the mapping as null.
            if (string.IsNullOrWhiteSpace(SelectedTarikhExcelColumn) || string.IsNullOrWhiteSpace(SelectedmablaghKolExcelColumn))
            {
                CMessageBox.Show("لطفاً ستون تاریخ و ستون مبلغ کل را انتخاب کنید.", "", CMessageBoxButton.OK, "I");
                return;
            }

            string message =
                $"آیا از انتخاب شرکت و سال مالی زیر اطمینان دارید؟\n\n" +
                $"شرکت: {CurrentCompany.Name}\n" +
                $"سال مالی: {CurrentFinancialYear.Title}\n";

            var confirm = CMessageBox.Show(
                message,
                "تأیید عملیات انتقال",
                CMessageBoxButton.YesNo,
                "W");

            // Any answer other than Yes, including closing the box, cancels before anything is
            // read.
            if (confirm != CMessageBoxResult.Yes)
                return;

            ExcelColumnMapping2col mapping = new ExcelColumnMapping2col()
            {
                TarikhSodorColumn = SelectedTarikhExcelColumn,
                MablaghKolColumn = SelectedmablaghKolExcelColumn,
                SharhSanadColumn = SelectedSharhExcelColumn
            };

            ExcelHesabInfo2col hesabInfo = new ExcelHesabInfo2col()
            {
                hesabBedehkar = SelectedHesabBedehkar,
                hesabBestankar = SelectedHesabBestankar,
                hesabVat = SelectedHesabVat,
                vat = vatValue,
                FinancialYear = CurrentFinancialYear,
            };

            try
            {
                // Cleared on each run so the log shows only this import.
                ProgressMessages.Clear();
                bool hasError = false;
                bool hasWarning = false;

                // Progress<T> created here on the UI thread posts each report back to that thread.
                // This lets the handler update bound properties and the ObservableCollection while
                // the service runs inside Task.Run. The lambda captures hasError and hasWarning
                // and sets each one once any report carries text in that slot.
                var progress = new Progress<(int progress, string status, string warning, string error)>(t =>
                {
                    ProgressValue = t.progress;

                    // The three slots are independent, so one report with both status and error
                    // adds two lines. ProgressValue is updated on every report, even one with no
                    // text.
                    if (!string.IsNullOrWhiteSpace(t.status))
                    {
                        ProgressText = t.status;
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - {t.status}",
                            Type = ProgressMessageType.Info
                        });
                    }

                    if (!string.IsNullOrWhiteSpace(t.warning))
                    {
                        hasWarning = true;
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ⚠️ {t.warning}",
                            Type = ProgressMessageType.Warning
                        });
                    }

                    if (!string.IsNullOrWhiteSpace(t.error))
                    {
                        hasError = true;
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ❌ {t.error}",
                            Type = ProgressMessageType.Error
                        });
                    }
                });

                // Resolved from the application-wide provider at the moment of the run, not
                // injected through the constructor.
                var exceltoSanadService = AppBootstrapper.ServiceProvider.GetRequiredService<IExcelToDocumentService>();
                // Task.Run keeps file reading and conversion off the UI thread so the window stays
                // responsive during the import.
                var sanadList = await Task.Run(async () =>
                {
                    return await exceltoSanadService.MakeSanadFromExcel2colWithProgressBarAsync(ExcelFilePath, mapping, hesabInfo, progress, IsForSales);
                });
                // A null or empty list ends the run with an error line and no review window,
                // whatever warnings were reported.
                if (sanadList == null || !sanadList.Any())
                {
                    CMessageBox.Show("هیچ سندی از اکسل تولید نشد.",
                                          "خطا",
                                          CMessageBoxButton.OK,
                                          "I");
                    ProgressText = "❌ هیچ سندی از اکسل تولید نشد";            // ← پیام به کاربر
                    ProgressMessages.Add(new ProgressMessage
                    {
                        Text = $"{DateTime.Now:HH:mm:ss} - ❌ هیچ سندی از اکسل تولید نشد",
                        Type = ProgressMessageType.Error
                    });
                    return;
                }
                // Errors take precedence over warnings in the wording. Declining keeps the log but
                // drops the generated list.
                if (hasError || hasWarning)
                {
                    string warnMsg = hasError
                        ? "⚠️ در هنگام تبدیل داده‌ها خطاهایی رخ داده است.\nآیا مایل به ادامه و بررسی دستی اسناد هستید؟"
                        : "⚠️ هشدارهایی در هنگام تبدیل داده‌ها وجود دارد.\nآیا مایل به ادامه هستید؟";

                    var result = CMessageBox.Show(
                        warnMsg,
                        "تأیید ادامه عملیات",
                        CMessageBoxButton.YesNo,
                        "W");

                    if (result != CMessageBoxResult.Yes)
                        return;
                }


                if (sanadList != null && sanadList.Any())
                {
                    // The window's dialog result decides the outcome: true is reported as saved,
                    // while false or null (window closed) is reported as cancelled or failed.
                    var window = new InputSanadHaWindow(_unitOfWork, sanadList);
                    bool? result = window.ShowDialog();

                    if (result == true)
                    {
                        CMessageBox.Show("✅ اسناد با موفقیت ذخیره شدند.", "", CMessageBoxButton.OK, "I");
                        ProgressText = "✅ اسناد با موفقیت ذخیره شدند.";               // ← پیام به کاربر
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ✅ اسناد با موفقیت ذخیره شدند",
                            Type = ProgressMessageType.Info
                        });

                    }
                    else
                    {
                        CMessageBox.Show("⚠️ عملیات ذخیره اسناد لغو شد یا با خطا مواجه شد.", "", CMessageBoxButton.OK, "I");
                        ProgressText = "❌  عملیات ذخیره اسناد لغو شد یا با خطا مواجه شد.";             // ← پیام به کاربر
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ❌  عملیات ذخیره اسناد لغو شد یا با خطا مواجه شد.",
                            Type = ProgressMessageType.Error
                        });

                    }
                }
            }
            catch (DbUpdateException dbEx)
            {
                string innerMsg = dbEx.InnerException?.Message ?? dbEx.Message;
                CustomMessageBox.ShowDialog("خطا در انتقال داده‌ها:\n" + innerMsg, "خطا", "E");
            }
            catch (Exception ex)
            {
                // Shows the whole exception string, including type and stack trace, not just the
                // message.
                CustomMessageBox.ShowDialog($"خطا در انتقال داده‌ها:\n{ex}", "خطا", "E");
            }
        }




        /// <summary>
        /// async void so the constructor can start it without waiting. A failed lookup is reported,
        /// but the handler is still attached because the subscription sits after the try/catch.
        /// Removing the handler before adding it keeps exactly one subscription from this instance
        /// if this runs more than once.
        /// </summary>
        private async void SetAppState()
        {
            try
            {
                CurrentCompany = 
                    await _companyService.GetByIdAsync(_appState.CurrentCompanyId);

                CurrentFinancialYear =
                    await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }

            // برای حالتی که کاربر در همین صفحه company/year را عوض می‌کند
            _appState.PropertyChanged -= AppState_PropertyChanged;
            _appState.PropertyChanged += AppState_PropertyChanged;

        }
        /// <summary>
        /// Reloads only the entity whose id changed, and other property names are ignored. Each
        /// reload awaits the service, so CurrentCompany or CurrentFinancialYear holds the old value
        /// until the lookup completes.
        /// </summary>
        private async void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(IApplicationStateService.CurrentCompanyId))
                {
                    CurrentCompany =
                        await _companyService.GetByIdAsync(_appState.CurrentCompanyId);
                }
                else if (e.PropertyName == nameof(IApplicationStateService.CurrentFinancialYearId))
                {
                    CurrentFinancialYear =
                       await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }
    }
}
