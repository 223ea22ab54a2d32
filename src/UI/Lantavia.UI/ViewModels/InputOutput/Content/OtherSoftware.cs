/*
 * Lets the user pick an Excel file, map its header columns to the fields of a Sanad, and turn the
 * rows into documents through IExcelToDocumentService. They are then opened in InputSanadHaWindow
 * for review and saving. The constructor wires the commands and starts SetAppState, which loads
 * the current company and financial year and subscribes to app-state changes. AllHesabs, the
 * active Hesab list for that company and year, is filled by Initialize or by a company/year
 * change. It is passed unchanged to the conversion service. Progress, warnings and errors from a
 * run go into ProgressMessages, which the copy and show commands later filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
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
namespace Lantavia.UI.ViewModels.InputOutput.Content
{
    public class OtherSoftWareImportViewModel : NotifyDataErrorBase
    {
        #region Fields
        /// <summary>
        /// Used to query Hesabs and handed to InputSanadHaWindow, which receives the generated
        /// documents for saving.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        #region Excel Fields

        // مدیریت هدر اکسل
        public ObservableCollection<string> _excelHeaderList = new ObservableCollection<string>();

        #endregion
        /// <summary>
        /// Supplies the current company and financial year ids; its PropertyChanged event drives
        /// reloading in AppState_PropertyChanged.
        /// </summary>
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;
        #endregion

        /// <summary>
        /// ------------------------
        /// ------  نگهدارنده حساب ها
        /// ------------------------
        /// </summary>
        List<Hesab> AllHesabs;


        #region 6. Commands

        /// <summary>
        /// Bound in the constructor to methods of this class; ShowReadDataCommand is asynchronous
        /// and awaits the whole conversion run.
        /// </summary>
        public ICommand SelectExcelFileCommand { get; }
        public ICommand ChoicePathCommand { get; }
        public ICommand ShowReadDataCommand { get; }
        public ICommand CopyErrorWarningCommand { get; }
        public ICommand ShowErrorWarningCommand { get; }
        #endregion

        #region 7. Properties
        #region Excel Properties

        /// <summary>
        /// The setter replaces the whole collection, so bound column selectors are notified through
        /// SetProperty rather than through collection-change events.
        /// </summary>
        public ObservableCollection<string> ExcelHeaderList
        {
            get => _excelHeaderList;
            set => SetProperty(ref _excelHeaderList, value);
        }

        private string _excelFilePath;

        public string ExcelFilePath
        {
            get => _excelFilePath;
            set => SetProperty(ref _excelFilePath, value);
        }

        /// <summary>
        /// True only while LoadExcelHeadersAsync runs; the finally block resets it even when
        /// reading the file fails.
        /// </summary>
        private bool _isLoadingHeaders;
        //indikator motghayer baraye inke sotoon ha dar hall load shodan hastand ya khyr
        public bool IsLoadingHeaders
        {
            get => _isLoadingHeaders;
            set => SetProperty(ref _isLoadingHeaders, value);
        }

        // مدیریت فیلدهای اکسل

        #region Excel Column

        private string _selectedTarikhExcelColumn;
        /// <summary>
        /// Each Selected*ExcelColumn holds a header name picked from ExcelHeaderList; all six are
        /// copied into an ExcelColumnMappingModel when conversion starts.
        /// </summary>
        public string SelectedTarikhExcelColumn
        {
            get => _selectedTarikhExcelColumn;
            set => SetProperty(ref _selectedTarikhExcelColumn, value);
        }

        private string _selectedShomareSanadExcelColumn;
        public string SelectedShomareSanadExcelColumn
        {
            get => _selectedShomareSanadExcelColumn;
            set => SetProperty(ref _selectedShomareSanadExcelColumn, value);
        }

        /// <summary>
        /// Unlike the other five columns, this one is not checked by ValidateExcelColumnSelections,
        /// so it may be left empty.
        /// </summary>
        private string _selectedSharhExcelColumn;
        public string SelectedSharhExcelColumn
        {
            get => _selectedSharhExcelColumn;
            set => SetProperty(ref _selectedSharhExcelColumn, value);
        }

        private string _selectedBedExcelColumn;
        public string SelectedBedExcelColumn
        {
            get => _selectedBedExcelColumn;
            set => SetProperty(ref _selectedBedExcelColumn, value);
        }

        private string _selectedBesExcelColumn;
        public string SelectedBesExcelColumn
        {
            get => _selectedBesExcelColumn;
            set => SetProperty(ref _selectedBesExcelColumn, value);
        }

        private string _selectedCodeHesabExcelColumn;

        public string SelectedCodeHesabExcelColumn
        {
            get => _selectedCodeHesabExcelColumn;
            set => SetProperty(ref _selectedCodeHesabExcelColumn, value);
        }
        #endregion



        #endregion

        #region Common Properties

        /// <summary>
        /// Loaded from the financial year service by id; ShowReadDataWithProgressBarAsync refuses
        /// to run while it is null.
        /// </summary>
        private FinancialYear _currentFinancialYear;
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

        /// <summary>
        /// Set from the Percent part of every progress report, including reports that carry only a
        /// warning or an error.
        /// </summary>
        private int _progressValue;

        public int ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        /// <summary>
        /// Timestamped log of one conversion run, cleared at the start of each run; entries are
        /// typed Info, Warning or Error so the copy and show commands can filter them.
        /// </summary>
        public ObservableCollection<ProgressMessage> ProgressMessages { get; } = new ObservableCollection<ProgressMessage>();

        private string _progressText;

        public string ProgressText
        {
            get => _progressText;
            set => SetProperty(ref _progressText, value);
        }




        #endregion

        #endregion

        #region 1. Constructors
       
        /// <summary>
        /// Leaves every service field and command unset, so an instance built this way has null
        /// commands and cannot load data.
        /// </summary>
        public OtherSoftWareImportViewModel()
        {
        }

        /// <summary>
        /// Commands are created before SetAppState runs; ChoicePathCommand is not assigned here.
        /// </summary>
        public OtherSoftWareImportViewModel(IUnitOfWork unitOfWork, IApplicationStateService appState, IFinancialYearService financialYearService, IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;
            #region Excel Command

            SelectExcelFileCommand = new RelayCommand(SelectExcelFile);
            // AsyncRelayCommand awaits the task, so an exception escaping the method would surface
            // through the command rather than being lost.
            ShowReadDataCommand = new AsyncRelayCommand(ShowReadDataWithProgressBarAsync);
            CopyErrorWarningCommand = new RelayCommand(CopyErrorsAndWarningsToClipboard);
            ShowErrorWarningCommand = new RelayCommand(ShowErrorWarning);


            #endregion

            // SetAppState is async void, so the constructor returns before CurrentCompany and
            // CurrentFinancialYear are loaded; they stay null until those awaits finish.
            SetAppState();
        }

        /// <summary>
        /// Must be awaited by the owner before conversion; until then AllHesabs is null unless a
        /// company or year change has already filled it.
        /// </summary>
        public async Task Initialize()
        {
            AllHesabs = await LoadAllHesabs();
        }


        /// <summary>
        /// Reads the company and year ids from app state at call time and keeps only active Hesab
        /// rows for that pair. Entities are loaded with tracking enabled on the unit of work's
        /// context.
        /// </summary>
        private async Task<List<Hesab>> LoadAllHesabs()
        {
            int companyId = _appState.CurrentCompanyId;
            int financialYearId = _appState.CurrentFinancialYearId;

            var accounts = await _unitOfWork.Hesabs.Query(asNoTracking: false).Where(h => h.CompanyId == companyId && h.FinancialYearId == financialYearId && h.IsActive).ToListAsync();

            // When nothing matches, the user is warned and a new empty list is returned, so
            // callers always get a list, never null.
            if (accounts == null || !accounts.Any())
            {
                CustomMessageBox.Show("برای شرکت و سال مالی انتخاب‌شده هنوز هیچ حسابی تعریف نشده است.\nلطفاً از طریق «مدیریت حساب‌ها» اقدام به تعریف حساب نمایید.\nتوجه داشته باشید برای حساب‌هایی که می‌خواهید سند روی آن‌ها ثبت شود، گزینه‌ی «قابل ثبت سند» را فعال کنید.  ",
                  "عدم وجود حساب", "W");

                return new List<Hesab>();
            }

            return accounts;
        }


        // انتخاب فایل اکسل
        private async void SelectExcelFile()
        {
            // Accepts both .xlsx and .xls; the title and filter are the only settings beyond an
            // empty initial directory.
            var dlg = new OpenFileDialog
            {
                Filter = "Excel Files (*.xlsx;*.xls)|*.xlsx;*.xls",
                Title = "انتخاب فایل اکسل فروش",
                InitialDirectory = string.Empty
            };
            // ShowDialog returns bool?; only true means a file was chosen. Cancelling leaves the
            // current path and header list untouched.
            if (dlg.ShowDialog(Application.Current.MainWindow) == true)
            {
                ExcelFilePath = dlg.FileName;
                OnPropertyChanged(nameof(ExcelFilePath));
                // Headers are reloaded for the new path; column selections made for an earlier
                // file are not cleared.
                await LoadExcelHeadersAsync(ExcelFilePath);
            }
        }

        /// <summary>
        /// Synchronous variant: reads the headers on the calling thread and replaces
        /// ExcelHeaderList; a read error is shown in a dialog and the old list is kept.
        /// </summary>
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
        /// Clears the list, reads the headers asynchronously, then swaps in a new collection. On
        /// failure the list stays empty because it was cleared first.
        /// </summary>
        private async Task LoadExcelHeadersAsync(string filePath)
        {
            try
            {
                IsLoadingHeaders = true;   // شروع بارگذاری
                // Clearing first empties the selectors while the file is read, so stale headers
                // from a previous file cannot be picked during loading.
                ExcelHeaderList.Clear();   // جدول قبلی پاک می‌شود
                var headers = await ReadExcelService.GetExcelHeadersAsync(filePath); // بارگیری غیرهمگام
                ExcelHeaderList = new ObservableCollection<string>(headers);     // اضافه کردن جدید
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "خطا در خواندن اکسل", "E");
            }
            finally
            {
                IsLoadingHeaders = false;  // پایان بارگذاری
            }
        }


        // کنترل اعتبارسنجی ستون‌های اکسل
        private async Task ShowReadDataWithProgressBarAsync()
        {
            // Checks run in order: file path, company, financial year, column selections, then
            // user confirmation. The first failing check shows a message and ends the method.
            if (string.IsNullOrWhiteSpace(ExcelFilePath))
            {
                CMessageBox.Show("ابتدا مسیر فایل اکسل را انتخاب کنید.", "", CMessageBoxButton.OK, "I");
                return;
            }


            // ==============================================
            // ۱. بررسی وجود حداقل یک شرکت
            // ==============================================
            if (_appState.CurrentCompanyId <= 0 || CurrentCompany == null)
            {
                // Both the id in app state and the loaded entity are required, because SetAppState
                // may not have finished or the lookup may have returned null.
                CMessageBox.Show(
                    "شما هنوز هیچ شرکتی و سال مالی در نرم‌افزار تعریف نکرده‌اید.\n" +
                    "لطفاً ابتدا در بخش «شرکت‌های من» یک شرکت ایجاد کنید و سپس در بخش «مدیریت سال‌های مالی»، سال مالی مربوطه را تعریف نمایید.",
                    "راهنما",
                    CMessageBoxButton.OK,
                    "I");

                return;
            }
            // ==============================================
            // ۲. بررسی وجود حداقل یک سال مالی برای شرکت فعلی
            // ==============================================
            if (_appState.CurrentFinancialYearId <= 0 || CurrentFinancialYear == null)
            {
                // CurrentCompany is non-null here because the previous check would have returned
                // otherwise.
                CMessageBox.Show(
                    $"برای شرکت «{CurrentCompany.Name}» هنوز سال مالی ثبت نشده است.\n" +
                    "لطفاً در بخش «مدیریت سال‌های مالی» یک سال مالی ایجاد و آن را به‌عنوان پیش‌فرض تنظیم نمایید.",
                    "راهنما",
                    CMessageBoxButton.OK,
                    "I");

                return;
            }

            if (!ValidateExcelColumnSelections())
                return;

            // پیام تایید نهایی

            string message =
             "آیا از انتخاب شرکت و سال مالی زیر اطمینان دارید؟\n\n" +
             $"شرکت: {CurrentCompany.Name}\n" +
             $"سال مالی: {CurrentFinancialYear.Title}\n";

            // Only an explicit Yes continues; closing the box or choosing No ends the method with
            // nothing changed.
            CMessageBoxResult confirm = CMessageBox.Show(
                message,
                "تأیید عملیات انتقال",
                CMessageBoxButton.YesNo,
                "W");

            if (confirm != CMessageBoxResult.Yes)
                return;



            // Column header names, not indexes, are passed to the service; an unselected Sharh
            // column is passed as null or empty.
            var columnMapping = new ExcelColumnMappingModel
            {

                CodeHesabColumn = SelectedCodeHesabExcelColumn,
                TarikhColumn = SelectedTarikhExcelColumn,
                ShomareSanadColumn = SelectedShomareSanadExcelColumn,
                SharhColumn = SelectedSharhExcelColumn,
                BedColumn = SelectedBedExcelColumn,
                BesColumn = SelectedBesExcelColumn
            };


            try
            {
                // پاک‌سازی قدیمی‌ها
                ProgressMessages.Clear();


                // Set from inside the progress callback and read after conversion to decide
                // whether to ask for confirmation before opening the save window.
                bool hasError = false;
                bool hasWarning = false;

                // Progress<T> posts each report to the synchronization context of the thread that
                // creates it. One report may carry progress, warning and error text together, and
                // each non-blank part adds its own message. Example: (40, "row 10", "", "code not
                // found") sets ProgressValue to 40, updates ProgressText, adds an Info and an
                // Error entry, and sets hasError.
                var progress = new Progress<(int Percent, string Progress, string Warning, string Error)>(t =>
                {



                    ProgressValue = t.Percent;

                    // آپدیت عدد کلی (مثلاً ۲۵٪)
                    if (!string.IsNullOrWhiteSpace(t.Progress))
                    {
                        ProgressText = t.Progress;

                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - {t.Progress}",
                            Type = ProgressMessageType.Info
                        });
                    }

                    // هشدار
                    if (!string.IsNullOrWhiteSpace(t.Warning))
                    {
                        hasWarning = true;
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ⚠️ {t.Warning}",
                            Type = ProgressMessageType.Warning
                        });
                    }

                    // خطا
                    if (!string.IsNullOrWhiteSpace(t.Error))
                    {
                        hasError = true;
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ❌ {t.Error}",
                            Type = ProgressMessageType.Error
                        });
                    }
                });


                #region ---اجرا-----

                // Resolved from the application-wide service provider at run time instead of being
                // injected through the constructor.
                var exceltoSanadService = AppBootstrapper.ServiceProvider
                         .GetRequiredService<IExcelToDocumentService>();

                // Task.Run moves the conversion off the calling thread; progress updates still
                // return through the Progress instance.
                var sanadList = await Task.Run(async () => await exceltoSanadService
                            .MakeSanadFromExcelWithProgressBarAsync(
                                ExcelFilePath,
                                columnMapping,
                                AllHesabs,
                                progress));

                // An empty or null result logs the failure in ProgressText and ProgressMessages
                // and stops before the save window is opened.
                if (sanadList == null || sanadList.Any() == false)
                {
                    CMessageBox.Show("هیچ سندی از اکسل تولید نشد.", "خطا", CMessageBoxButton.OK, "I");
                    ProgressText = $"❌ هیچ سندی از اکسل تولید نشد";
                    ProgressMessages.Add(new ProgressMessage
                    {
                        Text = $"{DateTime.Now:HH:mm:ss} - ❌ هیچ سندی از اکسل تولید نشد",
                        Type = ProgressMessageType.Error
                    });
                    return;
                }


                // Errors take precedence in the wording: if both flags are set, the error text is
                // shown. Declining ends the run and leaves the log for inspection.
                if (hasError || hasWarning)
                {
                    string mes = $"توصیه اکید می‌شود ادامه ندهید (گزینه «خیر» را انتخاب کنید) و ابتدا هشدارها و خطاها را بررسی و برطرف نمایید، مگر اینکه از صحت داده‌ها اطمینان کامل دارید.";

                    string warnMsg = hasError
                        ? $"⚠️ در هنگام تبدیل داده‌ها خطاهایی رخ داده است.\n\n{mes}\n\nآیا با وجود خطاها مایل به ادامه و بررسی دستی اسناد هستید؟"
                        : $"⚠️ هشدارهایی در هنگام تبدیل داده‌ها وجود دارد.\n\n{mes}\n\nآیا با وجود هشدارها مایل به ادامه هستید؟";

                    var result = CMessageBox.Show(warnMsg, "تأیید ادامه عملیات", CMessageBoxButton.YesNo, "W");

                    if (result != CMessageBoxResult.Yes)
                        return;
                }

                if (sanadList != null && sanadList.Any())
                {
                    // The generated list and the shared unit of work go to a modal window, which
                    // handles the actual review and saving.
                    var window = new InputSanadHaWindow(_unitOfWork, sanadList);

                    var result = window.ShowDialog();

                    // ShowDialog returns bool?; false and null are both treated as cancelled or
                    // failed saving.
                    if (result == true)
                    {
                        CMessageBox.Show("✅ اسناد با موفقیت ذخیره شدند.", "", CMessageBoxButton.OK, "I");

                        ProgressText = $"✅ اسناد با موفقیت ذخیره شدند.";
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ✅ اسناد با موفقیت ذخیره شدند",
                            Type = ProgressMessageType.Info
                        });
                    }
                    else
                    {
                        CMessageBox.Show("⚠️ عملیات ذخیره اسناد لغو شد یا با خطا مواجه شد.", "", CMessageBoxButton.OK, "I");
                        ProgressText = $"❌  عملیات ذخیره اسناد لغو شد یا با خطا مواجه شد.";
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ❌  عملیات ذخیره اسناد لغو شد یا با خطا مواجه شد.",
                            Type = ProgressMessageType.Error
                        });
                    }
                }

                #endregion
            }
            catch (DbUpdateException dbEx)
            {
                // نمایش خطای دقیق SQL
                var innerMsg = dbEx.InnerException?.Message ?? dbEx.Message;
                // Handled before the general catch so the inner exception's message, which usually
                // holds the database error text, is shown instead of the wrapper's.
                CustomMessageBox.ShowDialog("خطا در انتقال داده‌ها:\n" + innerMsg, "خطا", "E");
            }
            catch (Exception ex)
            {
                // Shows the full exception text, stack trace included, not just the message.
                CustomMessageBox.ShowDialog($"خطا در انتقال داده‌ها:\n{ex}", "خطا", "E");
            }
        }


        // کنترل اعتبارسنجی ستون‌های اکسل
        private bool ValidateExcelColumnSelections()
        {
            // Stops at the first missing column, so the order of these checks decides which field
            // the user is told about.
            if (string.IsNullOrWhiteSpace(SelectedCodeHesabExcelColumn))
                return ShowValidationError("کد حساب");

            if (string.IsNullOrWhiteSpace(SelectedTarikhExcelColumn))
                return ShowValidationError("تاریخ سند");

            if (string.IsNullOrWhiteSpace(SelectedShomareSanadExcelColumn))
                return ShowValidationError("شماره سند");

            if (string.IsNullOrWhiteSpace(SelectedBedExcelColumn))
                return ShowValidationError("مبلغ بدهکار");

            if (string.IsNullOrWhiteSpace(SelectedBesExcelColumn))
                return ShowValidationError("مبلغ بستانکار");


            return true;
        }

        /// <summary>
        /// Always returns false so callers can write return ShowValidationError(...) and fail
        /// validation in one step.
        /// </summary>
        private bool ShowValidationError(string fieldName)
        {
            CMessageBox.Show($"لطفاً ستون مربوط به «{fieldName}» را انتخاب کنید.", "راهنما", CMessageBoxButton.OK, "I");
            return false;
        }


        /// <summary>
        /// Copies only Warning and Error entries, one per line. An empty log and a log holding only
        /// Info entries each get their own message.
        /// </summary>
        private void CopyErrorsAndWarningsToClipboard()
        {
            if (ProgressMessages == null || !ProgressMessages.Any())
            {
                CMessageBox.Show("هیچ پیام خطا یا هشداری برای کپی وجود ندارد.", "اطلاع", CMessageBoxButton.OK, "I");
                return;
            }

            // فقط پیام‌های خطا و هشدار
            var messagesToCopy = ProgressMessages
                .Where(m => m.Type == ProgressMessageType.Warning || m.Type == ProgressMessageType.Error)
                .Select(m => m.Text)
                .ToList();

            if (!messagesToCopy.Any())
            {
                CMessageBox.Show("هیچ پیام خطا یا هشداری وجود ندارد.", "اطلاع", CMessageBoxButton.OK, "I");
                return;
            }

            string clipboardText = string.Join(Environment.NewLine, messagesToCopy);

            try
            {
                // Clipboard.SetText can throw when another process holds the clipboard, hence the
                // catch that reports the error instead.
                Clipboard.SetText(clipboardText);
                CMessageBox.Show("متن خطاها و هشدارها با موفقیت در کلیپ‌بورد کپی شد.", "موفقیت", CMessageBoxButton.OK, "I");
            }
            catch (Exception ex)
            {
                CMessageBox.Show("خطا در کپی به کلیپ‌بورد:\n" + ex.Message, "خطا", CMessageBoxButton.OK, "I");
            }
        }

        /// <summary>
        /// Same filtering as the clipboard copy, but joins the Warning and Error entries into a
        /// single message box.
        /// </summary>
        private void ShowErrorWarning()
        {
            if (ProgressMessages == null || !ProgressMessages.Any())
            {
                CMessageBox.Show("هیچ پیام خطا یا هشداری برای نمایش وجود ندارد.", "اطلاع", CMessageBoxButton.OK, "I");
                return;
            }

            // فقط پیام‌های خطا و هشدار
            var messagesToShow = ProgressMessages
                .Where(m => m.Type == ProgressMessageType.Warning || m.Type == ProgressMessageType.Error)
                .Select(m => m.Text)
                .ToList();

            if (!messagesToShow.Any())
            {
                CMessageBox.Show("هیچ پیام خطا یا هشداری وجود ندارد.", "اطلاع", CMessageBoxButton.OK, "I");
                return;
            }

            string fullText = string.Join(Environment.NewLine, messagesToShow);

            CMessageBox.Show(fullText, "نمایش خطا ها و هشدار", CMessageBoxButton.OK, "I");
        }



        #region Other


        /// <summary>
        /// Loads the current company and financial year, reporting a load error in a dialog; the
        /// event subscription after the try block happens even if loading failed.
        /// </summary>
        private async void SetAppState()
        {
            try
            {
                CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, asNoTracking: false);
                CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, asNoTracking: false);
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }

            // Removing the handler before adding it keeps it attached once, even if this method
            // runs more than once on the same instance.
            _appState.PropertyChanged -= AppState_PropertyChanged; // جلوگیری از اضافه شدن چندباره
            _appState.PropertyChanged += AppState_PropertyChanged;
        }

        /// <summary>
        /// Reacts only to CurrentCompanyId and CurrentFinancialYearId changes and ignores every
        /// other property name. Each reloads its own entity and then AllHesabs for the new id pair.
        /// Being async void, all exceptions are caught here.
        /// </summary>
        private async void AppState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(_appState.CurrentCompanyId))
                {
                    CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, asNoTracking: false);
                    // LoadAllHesabs reads both ids from app state, so the list reflects the new
                    // company paired with whatever year id app state holds at this moment.
                    AllHesabs = await LoadAllHesabs();
                }
                else if (e.PropertyName == nameof(_appState.CurrentFinancialYearId))
                {
                    CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, asNoTracking: false);
                    AllHesabs = await LoadAllHesabs();
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }

        #endregion
        #endregion
    }
}
