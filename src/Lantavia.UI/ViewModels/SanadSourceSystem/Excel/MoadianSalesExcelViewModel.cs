/*
 * Two view models let the user map the columns of a spreadsheet file to fields, then turn its rows
 * into a list of Sanad records through an import service. Both derive from
 * SanadImportViewModelBase and fill in its hooks: a dialog title, a reaction to the loaded
 * headers, a validation step and a method that builds the Sanad list. The validation step shows a
 * message box and returns false at the first missing choice. The build method packs the selected
 * column names and Hesab choices into a mapping object for a service that reads ExcelFilePath and
 * reports progress. MoadianSalesExcelViewModel asks the user for Hesab records and pre-selects
 * three columns from exact header texts. OtherSoftWareExcelViewModel needs five columns chosen by
 * hand and gives the service every active Hesab loaded by Initialize, so Initialize should finish
 * before an import starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Business.Services.ExcelCsv.ExcelToSanad;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Excel;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.Excel;
using CustomerMessageBox = Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.ViewModels.SanadSourceSystem.Excel.Base;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.SanadSourceSystem.Excel
{
    /// <summary>
    /// Each Sanad is built from three chosen Hesab records and four chosen columns. The IsForSales
    /// flag is handed through to the conversion service unchanged.
    /// </summary>
    public class MoadianSalesExcelViewModel : SanadImportViewModelBase
    {
        #region ─── Fields ─────────────────────────────────────────────────────────────────
        /// <summary>
        /// Only the full constructor sets this, so an instance made with the parameterless
        /// constructor has no service and cannot run CreateSanadListAsync.
        /// </summary>
        private readonly IMoadyanExcelToSanadService _exceltoSanadService;

        /// <summary>
        /// The full constructor sets this to true; CreateSanadListAsync only passes it on.
        /// </summary>
        private bool _isForSales;
        private Hesab _selectedHesabBedehkar;
        private Hesab _selectedHesabBestankar;
        private Hesab _selectedHesabVat;
        private string _selectedmablaghExcelColumn;
        private string _selectedTarikhExcelColumn;
        private string _selectedVatExcelColumn;
        private string _selectedSharhExcelColumn;
        /// <summary>
        /// Filled by Initialize; stays null until Initialize completes.
        /// </summary>
        private ObservableCollection<Hesab> _allAccounts;
        #endregion

        #region ─── Constructors ────────────────────────────────────────────────────────────
        /// <summary>
        /// Sets no dependencies, so Initialize and the import path have nothing to query through on
        /// an instance built this way.
        /// </summary>
        public MoadianSalesExcelViewModel() { }

        public MoadianSalesExcelViewModel(
            IUnitOfWork unitOfWork,
            IApplicationStateService appState,
            IFinancialYearService financialYearService,
            IMyCompanyService companyService,
            IMoadyanExcelToSanadService exceltoSanadService)
            : base(unitOfWork, appState, financialYearService, companyService)
        {
            _exceltoSanadService = exceltoSanadService;
            // Goes through the property setter, so a bound view is notified of the default value.
            IsForSales = true;
        }
        #endregion

        #region ─── Base overrides ──────────────────────────────────────────────────────────
        protected override string DialogTitle => "انتخاب فایل فروش (Excel یا CSV)";
        #endregion

        #region ─── Properties ─────────────────────────────────────────────────────────────
        public bool IsForSales { get => _isForSales; set => SetProperty(ref _isForSales, value); }

        /// <summary>
        /// SelectedHesabBedehkar and SelectedHesabBestankar are required by validation;
        /// SelectedHesabVat becomes required only once a Vat column is chosen.
        /// </summary>
        public Hesab SelectedHesabBedehkar { get => _selectedHesabBedehkar; set => SetProperty(ref _selectedHesabBedehkar, value); }
        public Hesab SelectedHesabBestankar { get => _selectedHesabBestankar; set => SetProperty(ref _selectedHesabBestankar, value); }
        public Hesab SelectedHesabVat { get => _selectedHesabVat; set => SetProperty(ref _selectedHesabVat, value); }
        /// <summary>
        /// Each holds a header name from the loaded file, or null for no column. Three are
        /// pre-filled by SetDefaultExcelColumns; the Sharh column never is.
        /// </summary>
        public string SelectedmablaghExcelColumn { get => _selectedmablaghExcelColumn; set => SetProperty(ref _selectedmablaghExcelColumn, value); }
        public string SelectedTarikhExcelColumn { get => _selectedTarikhExcelColumn; set => SetProperty(ref _selectedTarikhExcelColumn, value); }
        public string SelectedVatExcelColumn { get => _selectedVatExcelColumn; set => SetProperty(ref _selectedVatExcelColumn, value); }
        public string SelectedSharhExcelColumn { get => _selectedSharhExcelColumn; set => SetProperty(ref _selectedSharhExcelColumn, value); }

        /// <summary>
        /// The whole collection is swapped in by Initialize rather than edited in place, so the
        /// view gets a single change notification for the new list.
        /// </summary>
        public ObservableCollection<Hesab> AllAccounts
        {
            get => _allAccounts;
            set => SetProperty(ref _allAccounts, value);
        }
        #endregion

        #region ─── Initialize ─────────────────────────────────────────────────────────────
        /// <summary>
        /// After a warning, an empty query result still yields an empty collection, never null, so
        /// bindings always have a list.
        /// </summary>
        public async Task Initialize()
        {
            var allHesabs = await LoadAllHesabs();
            AllAccounts = new ObservableCollection<Hesab>(allHesabs);
        }

        private bool FilterHesab(object obj, string text)
        {
            if (!(obj is Hesab hesab)) return false;
            if (string.IsNullOrWhiteSpace(text)) return true;
            return (hesab.Title?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) ||
                   (hesab.Code?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Keeps Hesab records of the current company and financial year that are both IsActive and
        /// CanPost, ordered by FullPath. An empty result shows a warning and returns a new empty
        /// list, so callers need no null check.
        /// </summary>
        private async Task<List<Hesab>> LoadAllHesabs()
        {
            // Read once up front so the query filters on fixed values even if the application
            // state changes while awaiting.
            int companyId = _appState.CurrentCompanyId;
            int financialYearId = _appState.CurrentFinancialYearId;

            var accounts = await _unitOfWork.Hesabs.Query()
                .Where(h => h.CompanyId == companyId
                         && h.FinancialYearId == financialYearId
                         && h.IsActive
                         && h.CanPost)
                .OrderBy(h => h.FullPath)
                .ToListAsync();

            if (accounts == null || !accounts.Any())
            {
                CustomerMessageBox.CustomMessageBox.Show(
                    "برای شرکت و سال مالی انتخاب‌شده هنوز هیچ حسابی تعریف نشده است.\n" +
                    "لطفاً از طریق «مدیریت حساب‌ها» اقدام به تعریف حساب نمایید.\n" +
                    "توجه داشته باشید برای حساب‌هایی که می‌خواهید سند روی آن‌ها ثبت شود، گزینه‌ی «قابل ثبت سند» را فعال کنید.  ",
                    "عدم وجود حساب", "W");
                return new List<Hesab>();
            }

            return accounts;
        }
        #endregion

        #region ─── Base Method Overrides ───────────────────────────────────────────────────
        /// <summary>
        /// Receives the file's headers and only pre-selects default columns from them.
        /// </summary>
        protected override void OnHeadersLoaded(IEnumerable<string> headers)
        {
            SetDefaultExcelColumns(headers);
        }

        /// <summary>
        /// Each default is the first header whose trimmed text equals a fixed title, ignoring case.
        /// For example, a header with stray spaces around that title still matches after Trim. When
        /// nothing matches, FirstOrDefault gives null and any earlier choice is overwritten with
        /// null. Null headers are tolerated through x?.Trim().
        /// </summary>
        private void SetDefaultExcelColumns(IEnumerable<string> headers)
        {
            if (headers == null) return;

            // Materialised once so the three searches do not enumerate the source three times.
            var headerList = headers.ToList();

            SelectedmablaghExcelColumn = headerList.FirstOrDefault(x =>
                string.Equals(x?.Trim(), "مجموع بهای کالا و خدمات صورت‌حساب بدون مالیات‌ها و عوارض (ریال)", StringComparison.OrdinalIgnoreCase));

            SelectedTarikhExcelColumn = headerList.FirstOrDefault(x =>
                string.Equals(x?.Trim(), "تاریخ صدور صورت‌حساب", StringComparison.OrdinalIgnoreCase));

            SelectedVatExcelColumn = headerList.FirstOrDefault(x =>
                string.Equals(x?.Trim(), "مالیات بر ارزش افزوده", StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Checks Bedehkar, then Bestankar, then the Vat pair. The first failure shows one info
        /// message and returns false, so the user sees one problem at a time. It finishes
        /// synchronously through Task.FromResult.
        /// </summary>
        protected override Task<bool> ValidateBeforeImportAsync()
        {
            if (SelectedHesabBedehkar == null)
            {
                 CustomerMessageBox.CMessageBox.Show("لطفاً حساب بدهکار را انتخاب کنید.", "", Core.Enums.CMessageBoxButton.OK, "I");
                return Task.FromResult(false);
            }

            if (SelectedHesabBestankar == null)
            {
                CustomerMessageBox.CMessageBox.Show("لطفاً حساب بستانکار را انتخاب کنید.", "", Core.Enums.CMessageBoxButton.OK, "I");
                return Task.FromResult(false);
            }

            // A Vat column without a Vat Hesab is rejected. A Vat Hesab without a column passes,
            // and so does leaving both empty.
            if (!string.IsNullOrWhiteSpace(SelectedVatExcelColumn) && SelectedHesabVat == null)
            {
                CustomerMessageBox.CMessageBox.Show(
"ستون «مبلغ ارزش افزوده» در فایل اکسل انتخاب شده است، اما حساب ارزش افزوده برای ثبت سند مشخص نشده است.\n\n" +
"لطفاً حساب ارزش افزوده را انتخاب کنید.",
                 "انتخاب حساب ارزش افزوده", Core.Enums.CMessageBoxButton.OK, "I");
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Copies the current selections into a column mapping and an ExcelHesabInfo2col, then
        /// awaits the service. Unselected columns and a null SelectedHesabVat go through as null.
        /// The four-part progress tuple is passed along untouched.
        /// </summary>
        protected override async Task<List<Sanad>> CreateSanadListAsync(IProgress<(int, string, string, string)> progress)
        {
            var mapping = new MoadyanExcelToSanadColumnMapping
            {
                TarikhSodorColumn = SelectedTarikhExcelColumn,
                MablaghWithOutVatColumn = SelectedmablaghExcelColumn,
                MablaghVatColumn = SelectedVatExcelColumn,
                SharhSanadColumn = SelectedSharhExcelColumn
            };
            var hesabInfo = new ExcelHesabInfo2col()
            {
                hesabBedehkar = SelectedHesabBedehkar,
                hesabBestankar = SelectedHesabBestankar,
                hesabVat = SelectedHesabVat,
                FinancialYear = CurrentFinancialYear,
                FileType = FileType
            };
            // IsForSales is passed as the last argument and is not otherwise used in this class.
            return await _exceltoSanadService.MakeSanadFromMoadyanExcelWithProgressBarAsync(ExcelFilePath, mapping, hesabInfo, progress, IsForSales);
        }
        #endregion

        #region ─── Helper Methods ──────────────────────────────────────────────────────────
        private async void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(IApplicationStateService.CurrentCompanyId))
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
        #endregion
    }
    /// <summary>
    /// Each row of the file must carry its own Hesab code, document number, date and two amount
    /// columns. All active Hesab records, loaded by Initialize, go to the service together with the
    /// column mapping.
    /// </summary>
    public class OtherSoftWareExcelViewModel : SanadImportViewModelBase
    {
        #region ─── Fields ──────────────────────────────────────────────────────────────────
        /// <summary>
        /// Null until Initialize completes. CreateSanadListAsync passes it as it is, so an import
        /// started before Initialize hands the service null.
        /// </summary>
        private List<Hesab> AllHesabs;
        private string _selectedTarikhExcelColumn;
        private string _selectedShomareSanadExcelColumn;
        private string _selectedSharhExcelColumn;
        private string _selectedBedExcelColumn;
        private string _selectedBesExcelColumn;
        private string _selectedCodeHesabExcelColumn;
        #endregion

        #region ─── Constructors ────────────────────────────────────────────────────────────
        /// <summary>
        /// Sets no dependencies and no copy command; CopyErrorWarningCommand stays null on an
        /// instance built this way.
        /// </summary>
        public OtherSoftWareExcelViewModel() { }

        public OtherSoftWareExcelViewModel(
            IUnitOfWork unitOfWork,
            IApplicationStateService appState,
            IFinancialYearService financialYearService,
            IMyCompanyService companyService)
            : base(unitOfWork, appState, financialYearService, companyService)
        {

            // Only this class offers the copy command; it works on the ProgressMessages collection
            // from the base.
            CopyErrorWarningCommand = new RelayCommand(CopyErrorsAndWarningsToClipboard);
        }
        public ICommand CopyErrorWarningCommand { get; }
        #endregion

        #region ─── Base overrides ──────────────────────────────────────────────────────────
        protected override string DialogTitle => "انتخاب فایل اکسل فروش";
        #endregion

        #region ─── Properties ─────────────────────────────────────────────────────────────
        public string SelectedTarikhExcelColumn { get => _selectedTarikhExcelColumn; set => SetProperty(ref _selectedTarikhExcelColumn, value); }
        public string SelectedShomareSanadExcelColumn { get => _selectedShomareSanadExcelColumn; set => SetProperty(ref _selectedShomareSanadExcelColumn, value); }
        public string SelectedSharhExcelColumn { get => _selectedSharhExcelColumn; set => SetProperty(ref _selectedSharhExcelColumn, value); }
        public string SelectedBedExcelColumn { get => _selectedBedExcelColumn; set => SetProperty(ref _selectedBedExcelColumn, value); }
        public string SelectedBesExcelColumn { get => _selectedBesExcelColumn; set => SetProperty(ref _selectedBesExcelColumn, value); }
        public string SelectedCodeHesabExcelColumn { get => _selectedCodeHesabExcelColumn; set => SetProperty(ref _selectedCodeHesabExcelColumn, value); }
        #endregion

        #region ─── Initialize ─────────────────────────────────────────────────────────────
        /// <summary>
        /// Stores the list privately instead of exposing it, since the user never picks a Hesab
        /// here.
        /// </summary>
        public async Task Initialize()
        {
            AllHesabs = await LoadAllHesabs();
        }

        /// <summary>
        /// Unlike the sales view model, this filters only on IsActive and does not sort, so Hesab
        /// records without CanPost are included. The empty case shows the same warning and returns
        /// an empty list.
        /// </summary>
        private async Task<List<Hesab>> LoadAllHesabs()
        {
            int companyId = _appState.CurrentCompanyId;
            int financialYearId = _appState.CurrentFinancialYearId;

            var accounts = await _unitOfWork.Hesabs.Query()
                .Where(h => h.CompanyId == companyId
                         && h.FinancialYearId == financialYearId
                         && h.IsActive)
                .ToListAsync();

            if (accounts == null || !accounts.Any())
            {
                CustomerMessageBox.CustomMessageBox.Show(
                    "برای شرکت و سال مالی انتخاب‌شده هنوز هیچ حسابی تعریف نشده است.\n" +
                    "لطفاً از طریق «مدیریت حساب‌ها» اقدام به تعریف حساب نمایید.\n" +
                    "توجه داشته باشید برای حساب‌هایی که می‌خواهید سند روی آن‌ها ثبت شود، گزینه‌ی «قابل ثبت سند» را فعال کنید.  ",
                    "عدم وجود حساب", "W");
                return new List<Hesab>();
            }

            return accounts;
        }
        #endregion

        #region ─── Base Method Overrides ───────────────────────────────────────────────────
        /// <summary>
        /// Left empty: no column is pre-selected, so every column is chosen by hand.
        /// </summary>
        protected override void OnHeadersLoaded(IEnumerable<string> headers)
        {
        }

        /// <summary>
        /// Five columns are required and checked in this order; the Sharh column is optional. The
        /// first missing one shows a message naming that field and returns false.
        /// </summary>
        protected override Task<bool> ValidateBeforeImportAsync()
        {
            if (string.IsNullOrWhiteSpace(SelectedCodeHesabExcelColumn))
                return Task.FromResult(ShowValidationError("کد حساب"));

            if (string.IsNullOrWhiteSpace(SelectedTarikhExcelColumn))
                return Task.FromResult(ShowValidationError("تاریخ سند"));

            if (string.IsNullOrWhiteSpace(SelectedShomareSanadExcelColumn))
                return Task.FromResult(ShowValidationError("شماره سند"));

            if (string.IsNullOrWhiteSpace(SelectedBedExcelColumn))
                return Task.FromResult(ShowValidationError("مبلغ بدهکار"));

            if (string.IsNullOrWhiteSpace(SelectedBesExcelColumn))
                return Task.FromResult(ShowValidationError("مبلغ بستانکار"));

            return Task.FromResult(true);
        }

        /// <summary>
        /// Always returns false so each check can return its result directly after the message is
        /// shown.
        /// </summary>
        private bool ShowValidationError(string fieldName)
        {
            CustomerMessageBox.CMessageBox.Show($"لطفاً ستون مربوط به «{fieldName}» را انتخاب کنید.", "راهنما", Core.Enums.CMessageBoxButton.OK, "I");
            return false;
        }

        protected override async Task<List<Sanad>> CreateSanadListAsync(IProgress<(int, string, string, string)> progress)
        {
            var columnMapping = new ExcelColumnMappingModel
            {
                CodeHesabColumn = SelectedCodeHesabExcelColumn,
                TarikhColumn = SelectedTarikhExcelColumn,
                ShomareSanadColumn = SelectedShomareSanadExcelColumn,
                SharhColumn = SelectedSharhExcelColumn,
                BedColumn = SelectedBedExcelColumn,
                BesColumn = SelectedBesExcelColumn
            };

            // Resolved from the application-wide provider on every import rather than held in a
            // field; GetRequiredService throws if no IExcelToDocumentService is registered.
            var exceltoSanadService = AppBootstrapper.ServiceProvider.GetRequiredService<IExcelToDocumentService>();
            // از متد جدید استفاده می‌کنیم که پروگرس‌بار دارد
            return await exceltoSanadService.MakeSanadFromExcelWithProgressBarAsync(ExcelFilePath, columnMapping, AllHesabs, progress);
        }
        /// <summary>
        /// Collects the Text of Warning and Error messages, one per line, and puts it on the
        /// clipboard. A null or empty ProgressMessages and a list with only other message types
        /// each show a different notice and copy nothing.
        /// </summary>
        private void CopyErrorsAndWarningsToClipboard()
        {
            if (ProgressMessages == null || !ProgressMessages.Any())
            {
               CustomerMessageBox.CMessageBox.Show("هیچ پیام خطا یا هشداری برای کپی وجود ندارد.", "اطلاع", Core.Enums.CMessageBoxButton.OK, "I");
                return;
            }

            // فقط خطاها و هشدارها را جدا می‌کنیم
            var filtered = ProgressMessages
                .Where(m => m.Type == Core.Enums.ProgressMessageType.Warning ||
                            m.Type == Core.Enums.ProgressMessageType.Error)
                .Select(m => m.Text)
                .ToList();

            if (!filtered.Any())
            {
                CustomerMessageBox.CMessageBox.Show("هیچ پیام خطا یا هشداری وجود ندارد.", "اطلاع", Core.Enums.CMessageBoxButton.OK, "I");
                return;
            }

            var clipboardText = string.Join(Environment.NewLine, filtered);

            // Clipboard.SetText can throw when another process holds the clipboard; the
            // exception's message is shown instead of escaping the command.
            try
            {
                Clipboard.SetText(clipboardText);
                CustomerMessageBox.CMessageBox.Show("متن خطاها و هشدارها با موفقیت در کلیپ‌بورد کپی شد.", "موفقیت", Core.Enums.CMessageBoxButton.OK, "I");
            }
            catch (Exception ex)
            {
                CustomerMessageBox.CMessageBox.Show($"خطا در کپی به کلیپ‌بورد:\n{ex.Message}", "خطا", Core.Enums.CMessageBoxButton.OK, "I");
            }
        }
        #endregion

    }

}
