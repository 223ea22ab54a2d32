/*
 * Backs a settings screen that acts on the company and financial year currently chosen in the
 * shared application state. Three commands drive its work: renumbering every document header of
 * that company and year in date order, copying the database file to a backup path the user picks,
 * and listing document rows posted to accounts that have children and cannot take postings.
 * InitializeAsync loads the current company, the year and the year's date range. A PropertyChanged
 * subscription on the app-state service reloads the company or year object when its id changes.
 * Outcomes and errors are shown in modal message boxes, and the invalid-row report is also kept in
 * a bindable string.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.UI.Helper;
using Microsoft.Win32;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using Lantavia.Core.Enums;
using Lantavia.UI.Helper.CustomerMessageBox;
using System.Linq;
using System.ComponentModel;
using System.Windows;

using Lantavia.Core.Models.DataBase;
using System.Text;

namespace Lantavia.UI.ViewModels.Setting
{
    public class SettingViewModel : NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;
        private long _startDate;
        private long _endDate;
        private MyCompany _currentCompany;
        private FinancialYear _currentFinancialYear;
        private string _invalidSanadItemsResult;
        /// <summary>
        /// Wires each command to its handler and subscribes to app-state changes, so the view model
        /// follows later company or year switches without being rebuilt.
        /// </summary>
        public SettingViewModel(
            IUnitOfWork unitOfWork,
            IApplicationStateService appState,
            IMyCompanyService companyService,
            IFinancialYearService financialYearService)

        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;
            ReorderSanadNumbersCommand = new AsyncRelayCommand(ReorderSanadNumbersAsync);
            CreateBackupCommand = new RelayCommand(CreateBackup);
            FindInvalidSanadItemsCommand = new AsyncRelayCommand(FindInvalidSanadItemsAsync);
            AttachAppStateHandler();
        }
        /// <summary>
        /// Leaves every service, command and cached object null, so only the four-argument
        /// constructor yields an instance whose commands and loading work.
        /// </summary>
        public SettingViewModel()
        {
        }

        public ICommand ReorderSanadNumbersCommand { get; }
        public ICommand CreateBackupCommand { get; }
        
        public ICommand FindInvalidSanadItemsCommand { get; }


        /// <summary>
        /// Raises the change notification on every assignment, even when the value is unchanged.
        /// </summary>
        public long StartDateUnixMs
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                OnPropertyChanged(nameof(StartDateUnixMs));
            }
        }
        
        public long EndDateUnixMs
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                OnPropertyChanged(nameof(EndDateUnixMs));
            }
        }


        public MyCompany CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }

        public FinancialYear CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }
        
        public string InvalidSanadItemsResult
        {
            get => _invalidSanadItemsResult;
            set => SetProperty(ref _invalidSanadItemsResult, value);
        }
        /// <summary>
        /// Must run before the renumbering command, because that command puts CurrentCompany.Name
        /// and CurrentFinancialYear.Title into its dialogs. It reads StartDateUnix and EndDateUnix
        /// from the loaded year, so the year lookup is expected to return an object.
        /// </summary>
        public async Task InitializeAsync()
        {
            CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, false);
            CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, false);
            StartDateUnixMs = CurrentFinancialYear.StartDateUnix;
            EndDateUnixMs = CurrentFinancialYear.EndDateUnix;
        }

        /// <summary>
        /// Renumbers in two saves. The first save moves every header onto a unique temporary value.
        /// The second save writes sequential six-digit numbers. As a result, no new number is
        /// written while another header in the set still holds it as its old value.
        /// </summary>
        private async Task ReorderSanadNumbersAsync()
        {
            try
            {
                // 1️⃣ اعتبارسنجی اولیه
                if (_appState.CurrentCompanyId <= 0 || _appState.CurrentFinancialYearId <= 0)
                {
                    CustomMessageBox.ShowDialog("لطفاً شرکت و سال مالی را انتخاب کنید.",
                        "هشدار", "W");
                    return;
                }

                // 2️⃣ دریافت اسناد موجود
                var sanadHeaders = await _unitOfWork.Sanads
                    .Query(false)
                    .Where(h => h.CompanyId == _appState.CurrentCompanyId &&
                               h.FinancialYearId == _appState.CurrentFinancialYearId)
                    .OrderBy(h => h.TarikhSanadUnix)
                    .ThenBy(h => h.Id)
                    .ToListAsync();

                if (!sanadHeaders.Any())
                {
                    CustomMessageBox.ShowDialog(
                        $"هیچ سندی برای شرکت '{CurrentCompany.Name}' در سال مالی '{CurrentFinancialYear.Title}' یافت نشد.",
                        "اطلاع", "");
                    return;
                }

                // 3️⃣ تأیید کاربر
                var result = CMessageBox.Show(
                    $"آیا مطمئن هستید می‌خواهید شماره سندهای شرکت '{CurrentCompany.Name}' در سال مالی '{CurrentFinancialYear.Title}' را  بازشماری کنید؟\n\n" +
                    "⚠️ توجه: این عملیات غیرقابل بازگشت است.",
                    "تأیید عملیات", CMessageBoxButton.YesNo, "W");

                if (result != CMessageBoxResult.Yes) return;

                // 4️⃣ تخصیص شماره موقت برای جلوگیری از تداخل
                foreach (var sanad in sanadHeaders)
                {
                    // "TMP-" plus a 32-character hex Guid gives 36 characters, which stays under
                    // the 50-character limit noted here and cannot repeat across headers.
                    sanad.ShomareSanad = $"TMP-{Guid.NewGuid():N}"; // max length for varchar 50
                }

                // ذخیره تغییرات موقت
                await _unitOfWork.CompleteAsync();

                // 5️⃣ شماره‌گذاری جدید با اطمینان از طول صحیح
                int counter = 1;
                foreach (var sanad in sanadHeaders)
                {
                    // D6 pads to at least six digits: 1 becomes "000001" and 42 becomes "000042".
                    // A count above 999999 just grows longer, for example "1000000".
                    string newShomareSanad = counter.ToString("D6");
                    if (newShomareSanad.Length > 50)
                        throw new InvalidOperationException($"شماره سند جدید ({newShomareSanad}) بیش از ۵۰ کاراکتر است.");

                    sanad.ShomareSanad = newShomareSanad;
                    counter++;
                }

                // ذخیره تغییرات نهایی
                await _unitOfWork.CompleteAsync();

                // 6️⃣ پیام موفقیت
                CustomMessageBox.ShowDialog(
                    $"✅ شماره‌گذاری {sanadHeaders.Count} سند شرکت '{CurrentCompany.Name}' در سال مالی '{CurrentFinancialYear.Title}' با موفقیت انجام شد.",
                    "موفق", "S");
            }
            catch (Microsoft.EntityFrameworkCore.DbUpdateException dbEx)
            {
                var innerMsg = dbEx.InnerException?.Message ?? "بدون جزئیات اضافی";
                CustomMessageBox.ShowDialog(
                    $"خطا در به‌روزرسانی پایگاه داده:\n{dbEx.Message}\n{innerMsg}",
                    "خطا", "E");
            }
            catch (Exception ex)
            {
                var innerMsg = ex.InnerException?.Message ?? "بدون جزئیات اضافی";
                CustomMessageBox.ShowDialog(
                    $"خطا در مرتب‌سازی شماره اسناد:\n{ex.Message}\n{innerMsg}",
                    "خطا", "E");
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread and shows a dialog for each outcome.
        /// </summary>
        public void CreateBackup()
        {
            try
            {
                // همان فایلی که برنامه باز می‌کند (AppBootstrapper: Data Source=LantaviaDatabase2.db)
                string dbFilePath = Path.GetFullPath("LantaviaDatabase2.db");

                if (!File.Exists(dbFilePath))
                {
                    CustomMessageBox.ShowDialog("فایل دیتابیس پیدا نشد.", "خطا", "E");
                    return;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Backup files (*.db)|*.db",
                    FileName = $"LantaviaDatabase_Backup_{DateTime.Now:yyyyMMdd_HHmmss}.db",
                    Title = "انتخاب مسیر ذخیره نسخه پشتیبان"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    string targetPath = saveFileDialog.FileName;
                    // بستن اتصال‌های آزاد تا تغییرات فایل WAL در خود فایل دیتابیس نوشته شود
                    Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                    // Overwriting is allowed because the save dialog has already let the user
                    // confirm the target file.
                    File.Copy(dbFilePath, targetPath, overwrite: true);

                    MessageBox.Show($"نسخه پشتیبان با موفقیت ایجاد شد:\n{targetPath}", "Backup موفق", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog("خطا در ایجاد نسخه پشتیبان:\n" + ex.Message, "Backup ناموفق", "E");
            }
        }

        /// <summary>
        /// Flags rows whose account cannot take postings but has child accounts. The report names
        /// the child accounts so the user knows which one to move the row to.
        /// </summary>
        private async Task FindInvalidSanadItemsAsync()
        {
            try
            {
                if (_appState.CurrentCompanyId <= 0 || _appState.CurrentFinancialYearId <= 0)
                {
                    CustomMessageBox.ShowDialog("لطفاً شرکت و سال مالی را انتخاب کنید.",
                        "هشدار", "W");
                    return;
                }

                // The company and year filter reads the app-state ids at query time, not the
                // cached CurrentCompany or CurrentFinancialYear objects.
                var invalidItems = await _unitOfWork.SanadItems
                    .Query(false)
                    .Include(si => si.Sanad)
                    .Include(si => si.Hesab)
                        .ThenInclude(h => h.Children)
                    .Where(si => si.Sanad.CompanyId == _appState.CurrentCompanyId &&
                                 si.Sanad.FinancialYearId == _appState.CurrentFinancialYearId &&
                                 !si.Hesab.CanPost && si.Hesab.Children.Any())
                    .OrderBy(si => si.Sanad.ShomareSanad)
                    .Select(si => new
                    {
                        ShomareSanad = si.Sanad.ShomareSanad,
                        TarikhSanad = si.Sanad.TarikhSanadUnix,
                        HesabCode = si.Hesab.Code,
                        HesabTitle = si.Hesab.Title,
                        Bedehkar = si.MablaghBedehkar,
                        Bestankar = si.MablaghBestankar,
                        TafsilHa = si.Hesab.Children.Select(c => c.Code+" - "+c.Title).ToList()
                    })
                    .ToListAsync();
                // On an empty result only the bound text is updated and no dialog opens. The
                // non-empty path both stores and shows the report.
                if (!invalidItems.Any())
                {
                    InvalidSanadItemsResult = "✅ هیچ سند اشتباهی یافت نشد.";
                    return;
                }

                // 🔹 تنظیم راهنمای اصلاح
                var result = new StringBuilder();
                // The correction steps come before the item count and the per-row blocks, so they
                // appear at the top of the report.
                result.AppendLine("\n💡 روش اصلاح:");
                result.AppendLine("۱. به بخش «سند ها» مراجعه کنید.");
                result.AppendLine("۲. شماره سندهای لیست شده در پایین را پیدا کنید.");
                result.AppendLine("۳. روی دکمه «ویرایش» سند کلیک کنید.");
                result.AppendLine("۴. ردیف مورد نظر را اصلاح و حساب را از سطح «معین» به «تفصیلی» مربوطه تغییر دهید.");
                result.AppendLine("۵. در نهایت سند را ذخیره (تأیید) کنید.");

                result.AppendLine($"⚠️ تعداد {invalidItems.Count} ردیف سند اشتباه یافت شد:\n");
                result.AppendLine(new string('─', 60));

                foreach (var item in invalidItems)
                {
                    result.AppendLine($"📄 سند: {item.ShomareSanad}");
                    result.AppendLine($"   حساب: {item.HesabCode} - {item.HesabTitle}");
                    // N0 formats with group separators and no decimals, using the current culture.
                    result.AppendLine($"   بدهکار: {item.Bedehkar:N0}  |  بستانکار: {item.Bestankar:N0}");
                    result.AppendLine($"   تفصیلی‌های موجود: {string.Join(" , ", item.TafsilHa)}");
                    result.AppendLine(new string('─', 60));
                }

                // The same text is stored for binding and shown in the warning dialog.
                InvalidSanadItemsResult = result.ToString();
                CustomMessageBox.ShowDialog(InvalidSanadItemsResult, "اسناد نیازمند اصلاح سطح حساب", "W");
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا:\n{ex.Message}", "خطا", "E");
            }
        }


        // نوتیفیکیشن وقتی مقدار تغییر کرد
        private void AttachAppStateHandler()
        {
            _appState.PropertyChanged += AppState_PropertyChanged;
        }

        /// <summary>
        /// Declared async void because it is an event handler. Its own catch is the only thing that
        /// stops a failed lookup from escaping as an unobserved exception.
        /// </summary>
        private async void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // nameof on the field's member gives just "CurrentCompanyId", which matches the
                // property name the service raises.
                if (e.PropertyName == nameof(_appState.CurrentCompanyId))
                {
                    // Only the company or year object is refreshed here. StartDateUnixMs and
                    // EndDateUnixMs keep the values set by InitializeAsync.
                    CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId,true);
                }
                else if (e.PropertyName == nameof(_appState.CurrentFinancialYearId))
                {
                    CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId,true);
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }
    }
}
