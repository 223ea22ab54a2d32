/*
 * Drives one shared import flow for accounting documents (Sanad) read from an Excel or CSV file,
 * leaving file-specific validation and conversion to derived view models. The constructor loads
 * the current company and financial year from the application state service and keeps them
 * refreshed when that state changes. ShowReadDataCommand runs a fixed sequence: prerequisite
 * checks, the subclass check, user confirmation, then conversion on a background task while
 * progress is reported. After that, any warnings or errors prompt the user, and the results window
 * is opened. ProgressValue, ProgressText and ProgressMessages carry the live status and a
 * timestamped log for the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.General;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.CustomExceptions;
using Lantavia.UI.Views.SanadSourceSystem.Excel;



namespace Lantavia.UI.ViewModels.SanadSourceSystem.Excel.Base
{
    /// <summary>
    /// ViewModel پایه برای ایمپورت اسناد (زنجیرهٔ General و Manual و هر پروفایل دیگر)
    /// </summary>
    public abstract class SanadImportViewModelBase : ExcelOrCsvImportViewModelBase
    {
        /// <summary>
        /// Shared with the results window, which receives this unit of work together with the
        /// produced documents.
        /// </summary>
        protected readonly IUnitOfWork _unitOfWork;
        protected readonly IApplicationStateService _appState;
        protected readonly IFinancialYearService _financialYearService;
        protected readonly IMyCompanyService _companyService;

        protected SanadImportViewModelBase()
        {
        }
        /// <summary>
        /// Services are stored before the command and state loading are set up, because SetAppState
        /// reads them immediately.
        /// </summary>
        protected SanadImportViewModelBase(
            IUnitOfWork unitOfWork,
            IApplicationStateService appState,
            IFinancialYearService financialYearService,
            IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _financialYearService = financialYearService;
            _companyService = companyService;

            ShowReadDataCommand = new AsyncRelayCommand(ShowReadDataWithProgressBarAsync);

            // Not awaited, so the constructor returns before the company and year are loaded;
            // until then CurrentCompany and CurrentFinancialYear stay null, and
            // ShowReadDataWithProgressBarAsync refuses to run.
            SetAppState();

        }
        // =========================================================
        // کامند مشترک برای همهٔ انواع ایمپورت
        // =========================================================
        public ICommand ShowReadDataCommand { get; protected set; }

        /// <summary>
        /// Exposed for derived view models and the view; this class never assigns it.
        /// </summary>
        private string _currentImportTitle;
        public string CurrentImportTitle
        {
            get => _currentImportTitle;
            set => SetProperty(ref _currentImportTitle, value);
        }


        private FinancialYear _currentFinancialYear;
        public FinancialYear CurrentFinancialYear
        {
            get => this._currentFinancialYear;
            set => SetProperty(ref this._currentFinancialYear, value, propertyName: nameof(CurrentFinancialYear));
        }
        private MyCompany _currentCompany;
        public MyCompany CurrentCompany
        {
            get => this._currentCompany;
            set => SetProperty(ref this._currentCompany, value, propertyName: nameof(CurrentCompany));
        }
        private int _progressValue;
        public int ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        private string _progressText;
        public string ProgressText
        {
            get => _progressText;
            set => SetProperty(ref _progressText, value);
        }
        /// <summary>
        /// Append-only log for one import run; it is cleared at the start of each confirmed run, so
        /// earlier entries stay visible until the next attempt.
        /// </summary>
        public ObservableCollection<ProgressMessage> ProgressMessages { get; }
            = new ObservableCollection<ProgressMessage>();

        /// <summary>
        /// Loads the company first and then the year, each by the id held in the application state.
        /// A failure shows an error box and leaves the values as they were.
        /// </summary>
        private async void SetAppState()
        {
            try
            {
                this.CurrentCompany = await this._companyService.GetByIdAsync(_appState.CurrentCompanyId, false);
                this.CurrentFinancialYear = await this._financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, false);
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
            // Unsubscribing before subscribing keeps exactly one handler attached, even if this
            // method runs more than once. The handler is attached even when loading failed, so a
            // later state change can still fill the values.
            this._appState.PropertyChanged -= AppState_PropertyChanged;
            this._appState.PropertyChanged += AppState_PropertyChanged;
        }
        /// <summary>
        /// Reloads only the entity whose id changed; any other property name is ignored. A failed
        /// load shows the same error box as the initial load.
        /// </summary>
        private async void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "CurrentCompanyId")
                {
                    this.CurrentCompany = await this._companyService.GetByIdAsync(_appState.CurrentCompanyId, false);

                }
                else if (e.PropertyName == nameof(this._appState.CurrentFinancialYearId))
                {
                    this.CurrentFinancialYear = await this._financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, false);
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }
        // تابع ناظر است و کارایی آن این است که قبل از عملیات اصلی پردازش اکسل چک کنیم که آیا شرایط لازم برای ذخیره سازی داده ها برقرار است یا خیر و در صورتی که برقرار باشد مراحل پردازش و سنداسازی را شروع می کند
        // در صورتی هم که شرایط برقرار نباشد ویا اطلاعات فایل اکسل نادرست باشد متوقف می شود و هشدار یا پیام خطای مناسبی را نمایش می دهد
        protected async Task ShowReadDataWithProgressBarAsync()
        {
            // اگر مسیر فایل انتخاب نشده باشد، از ادامه جلوگیری کنیم
            if (string.IsNullOrWhiteSpace(this.ExcelFilePath))
            {
                // Checked first and needs no services, so a missing path is reported before any
                // company or year check.
                CMessageBox.Show("ابتدا مسیر فایل اکسل را انتخاب کنید.", "", CMessageBoxButton.OK, "I");
                return;
            }

            // Both the id and the loaded entity must be present; the entity can still be null if
            // the asynchronous load has not finished or failed.
            if (_appState.CurrentCompanyId <= 0 || CurrentCompany == null)
            {
                const string message =
                    "شما هنوز هیچ شرکتی و سال مالی در نرم‌افزار تعریف نکرده‌اید.\n" +
                    "لطفاً ابتدا در بخش «شرکت‌های من» یک شرکت ایجاد کنید و سپس در بخش «مدیریت سال‌های مالی»، سال مالی مربوطه را تعریف نمایید.";

                CMessageBox.Show(message, "راهنما", CMessageBoxButton.OK, "I");
                return;
            }

            // Runs only after the company check passes, which is why CurrentCompany.Name can be
            // used in the message without a null check.
            if (_appState.CurrentFinancialYearId <= 0 || CurrentFinancialYear == null)
            {
                string message =
                    $"برای شرکت «{CurrentCompany.Name}» هنوز سال مالی ثبت نشده است.\n" +
                    "لطفاً در بخش «مدیریت سال‌های مالی» یک سال مالی ایجاد و آن را به‌عنوان پیش‌فرض تنظیم نمایید.";

                CMessageBox.Show(message, "راهنما", CMessageBoxButton.OK, "I");
                return;
            }
            //اینجا چک می کنیم که شرایط ذخیره سازی داده ها در دیتابیس مهیا است یا خیر
            if (!await ValidateBeforeImportAsync())
                return;

            // پیام برای تأیید عملیات
            string confirmMessage =
                $"آیا از انتخاب شرکت و سال مالی زیر اطمینان دارید؟\n\n" +
                $"شرکت: {this.CurrentCompany.Name}\n" +
                $"سال مالی: {this.CurrentFinancialYear.Title}\n";

            var confirm = CMessageBox.Show(
                confirmMessage,
                "تأیید عملیات انتقال",
                CMessageBoxButton.YesNo,
                "W");

            if (confirm != CMessageBoxResult.Yes)
                return;

            try
            {
                // Reset per run; hasError and hasWarning are captured by the progress callback and
                // read after conversion to decide whether to ask the user.
                this.ProgressMessages.Clear();
                bool hasError = false;
                bool hasWarning = false;

                // پیشرفت‌نما
                var progress = new Progress<(int percent, string msg, string warnMsg, string errMsg)>(t =>
                {
                    // Percent is applied on every report, even one with no text. For example, a
                    // report of (40, empty, "x", null) moves the bar to 40 and logs one warning
                    // entry. It also sets hasWarning and leaves ProgressText unchanged.
                    ProgressValue = t.percent;

                    // پیام معمولی پیشرفت
                    if (!string.IsNullOrWhiteSpace(t.msg))
                    {
                        // Only informational messages replace the status line; warnings and errors
                        // are only appended to the log and raise their flags.
                        this.ProgressText = t.msg;
                        this.ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - {t.msg}",
                            Type = ProgressMessageType.Info
                        });
                    }

                    // پیام‌های هشدار و خطا
                    if (!string.IsNullOrWhiteSpace(t.warnMsg))
                    {
                        hasWarning = true;
                        this.ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ⚠️ {t.warnMsg}",
                            Type = ProgressMessageType.Warning
                        });
                    }

                    if (!string.IsNullOrWhiteSpace(t.errMsg))
                    {
                        hasError = true;
                        this.ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ❌ {t.errMsg}",
                            Type = ProgressMessageType.Error
                        });
                    }
                });

                // ویژگی مخصوص در پروسه هرمحیط
                var sanadList = await Task.Run(() => CreateSanadListAsync(progress));

                // A null list and an empty list are both treated as failure; the run ends without
                // opening the results window.
                if (sanadList == null || !sanadList.Any())
                {
                    CMessageBox.Show("هیچ سندی از اکسل تولید نشد.", "خطا", CMessageBoxButton.OK, "I");
                    this.ProgressText = "❌ هیچ سندی از اکسل تولید نشد";
                    ProgressMessages.Add(new ProgressMessage
                    {
                        Text = $"{DateTime.Now:HH:mm:ss} - ❌ هیچ سندی از اکسل تولید نشد",
                        Type = ProgressMessageType.Error
                    });
                    return;
                }

                // اگر خطا یا هشدار داشتیم → سؤال از کاربر
                if (hasError || hasWarning)
                {
                    // When both flags are set, the error wording is chosen, because hasError is
                    // tested first.
                    string warnMsg = hasError
                        ? "⚠️ در هنگام تبدیل داده‌ها خطاهایی رخ داده است.\nآیا مایل به ادامه و بررسی دستی اسناد هستید؟"
                        : "⚠️ هشدارهایی در هنگام تبدیل داده‌ها وجود دارد.\nآیا مایل به ادامه هستید؟";

                    var warnResult = CMessageBox.Show(
                        warnMsg,
                        "تأیید ادامه عملیات",
                        CMessageBoxButton.YesNo,
                        "W");

                    // Declining ends the run quietly; the produced documents are dropped and
                    // nothing further is logged.
                    if (warnResult != CMessageBoxResult.Yes)
                        return;
                }

                // Reached only with a non-empty list and either no problems or explicit user
                // consent.
                OpenResultWindowAndReport(sanadList);

            }
            catch (ExcelFileException ex)
            {
                // An ExcelFileException thrown anywhere in the try block, including inside the
                // background conversion, is caught here. Its message goes to both the log and a
                // dialog.
                ProgressText = "❌ پردازش فایل اکسل با خطا متوقف شد.";
                this.ProgressMessages.Add(new ProgressMessage
                {
                    Text = $"{DateTime.Now:HH:mm:ss} - ❌ {ex.Message}",
                    Type = ProgressMessageType.Error
                });

                CustomMessageBox.ShowDialog(
                    ex.Message,
                    "خطا در پردازش فایل اکسل",
                    "E");
            }
            catch (DbUpdateException dbEx)
            {
                // The inner exception's message is preferred because it usually carries the
                // database provider's detail. The outer message is used only when there is no
                // inner exception.
                string innerMsg = dbEx.InnerException?.Message ?? dbEx.Message;

                ProgressText = "❌ خطا در ذخیره اسناد.";
                this.ProgressMessages.Add(new ProgressMessage
                {
                    Text = $"{DateTime.Now:HH:mm:ss} - ❌ خطا در ذخیره اسناد",
                    Type = ProgressMessageType.Error
                });

                CustomMessageBox.ShowDialog(
                    $"در هنگام ذخیره اسناد خطایی رخ داد.\n\n{innerMsg}",
                    "خطا در ذخیره اسناد",
                    "E");
            }
            catch (Exception)
            {
                // Any other exception is swallowed, and its message is not shown; the user only
                // gets a generic log entry and dialog.
                ProgressText = "❌ خطایی غیرمنتظره رخ داد.";
                this.ProgressMessages.Add(new ProgressMessage
                {
                    Text = $"{DateTime.Now:HH:mm:ss} - ❌ خطایی غیرمنتظره رخ داد",
                    Type = ProgressMessageType.Error
                });

                CustomMessageBox.ShowDialog(
                   "در هنگام پردازش اطلاعات خطایی غیرمنتظره رخ داد.\n\nلطفاً دوباره تلاش کنید. در صورت تکرار مشکل، اطلاعات فایل اکسل را بررسی کنید.",
                   "خطای غیرمنتظره",
                   "E");
            }
        }

        // =========================================================
        // متدهایی که باید در ViewModel‌های فرزند override شوند
        // =========================================================

        /// <summary>
        /// قبل از اجرای خواندن و دسته‌بندی سند ها چک می کند که آیا شرایط لازم برای انجام عمیلیات را دارا است یا خیر
        /// </summary>
        protected abstract Task<bool> ValidateBeforeImportAsync();
        /// <summary>
        /// کارویژه این تابع گرفتن اطلاعات خام اکسل و تبدیل آنها به لیستی از اسناد
        /// این بخش در هر پروسه ایمپورت مجزا است چرا که به شدت به آن ارتباط دارد
        /// </summary>
        protected abstract Task<List<Sanad>> CreateSanadListAsync(IProgress<(int percent, string msg, string warnMsg, string errMsg)> progress);

        /// <summary>
        /// در این تابع اسناد تولید شده از فایل اکسل به پنجره نمایش آنها داده می شود
        /// و بعد از تایید نمایش به لایه دیتابیس فرستاده می شوند
        /// </summary>
        protected virtual void OpenResultWindowAndReport(List<Sanad> sanadList)
        {
            // The window receives the unit of work and the list; what is saved and when is decided
            // inside the window.
            var window = new ImportSanadHaWindow(this._unitOfWork, sanadList);
            var userResult = window.ShowDialog();

            // ShowDialog returns a nullable bool, so only an explicit true counts as success;
            // false and null both fall to the cancel-or-failure branch.
            bool saveSuccess = userResult == true;

            if (saveSuccess)
            {
                // A success box, the status line and the log entry are updated together so the
                // view and the dialog agree.
                CMessageBox.Show(
                    "✅ اسناد با موفقیت ذخیره شدند.",
                    "",
                    CMessageBoxButton.OK,
                    "I");
                this.ProgressText = "✅ اسناد با موفقیت ذخیره شدند.";
                ProgressMessages.Add(new ProgressMessage
                {
                    Text = $"{DateTime.Now:HH:mm:ss} - ✅ اسناد با موفقیت ذخیره شدند",
                    Type = ProgressMessageType.Info
                });
            }
            else
            {
                // Cancellation and failure cannot be told apart here, so one message covers both,
                // and the log entry is marked as an error.
                CMessageBox.Show(
                    "⚠️ عملیات ذخیره اسناد لغو شد یا با خطا مواجه شد.",
                    "",
                    CMessageBoxButton.OK,
                    "I");
                this.ProgressText = "❌ عملیات ذخیره اسناد لغو شد یا با خطا مواجه شد.";
                ProgressMessages.Add(new ProgressMessage
                {
                    Text = $"{DateTime.Now:HH:mm:ss} - ❌ عملیات ذخیره اسناد لغو شد یا با خطا مواجه شد.",
                    Type = ProgressMessageType.Error
                });
            }
        }
    }
}
