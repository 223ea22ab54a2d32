/*
 * Collects the settings for turning a bank sales spreadsheet into Sanad records and hands them to
 * the Excel-to-document service. Initialize loads the postable accounts of the current company and
 * financial year into AllAccounts for the account selectors. ValidateBeforeImportAsync checks the
 * VAT rate, the two required accounts and the date and total columns. It stops at the first
 * problem with a message and leaves the parsed rate in _vatValue. CreateSanadListAsync then packs
 * the selections and that rate into a column mapping and account info and returns the service's
 * Sanad list, so validation must run before it for the rate to be current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Business.Services.ExcelCsv.ExcelToSanad;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Excel;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.ViewModels.SanadSourceSystem.Excel.Base;

namespace Lantavia.UI.ViewModels.SanadSourceSystem.Excel
{
    /// <summary>
    /// Supplies the base import flow with this source's dialog title, validation and Sanad
    /// creation; OnHeadersLoaded is empty, so loaded headers change no state here.
    /// </summary>
    public class BankSalesExcelViewModel : SanadImportViewModelBase
    {
        #region Fields

        /// <summary>
        /// Passed to the service as its last argument; the service-taking constructor sets it to
        /// true.
        /// </summary>
        private bool _isForSales;
        private Hesab? _selectedHesabBedehkar;
        private Hesab? _selectedHesabBestankar;
        private Hesab? _selectedHesabVat;
        private string? _selectedmablaghKolExcelColumn;
        private string? _selectedTarikhExcelColumn;
        private string? _selectedVat;
        private string? _selectedSharhExcelColumn;
        private ObservableCollection<Hesab> _allAccounts;
        /// <summary>
        /// Rate parsed by ValidateBeforeImportAsync and read by CreateSanadListAsync; it stays 0
        /// when the rate box is empty, meaning no VAT.
        /// </summary>
        private double _vatValue;


        #endregion

        #region Constructors

        /// <summary>
        /// Builds the view model without services; IsForSales stays false and AllAccounts stays
        /// null.
        /// </summary>
        public BankSalesExcelViewModel()
        {
        }
        public BankSalesExcelViewModel(IUnitOfWork unitOfWork, IApplicationStateService appState, IFinancialYearService financialYearService, IMyCompanyService companyService) : base(unitOfWork, appState, financialYearService, companyService)
        {
            IsForSales = true;
        }

        #endregion

        #region Properties

        protected override string DialogTitle => "انتخاب فایل فروش (Excel یا CSV)";

        public bool IsForSales
        {
            get => _isForSales;
            set => SetProperty(ref _isForSales, value);
        }

        public Hesab? SelectedHesabBedehkar
        {
            get => _selectedHesabBedehkar;
            set => SetProperty(ref _selectedHesabBedehkar, value);
        }

        public Hesab? SelectedHesabBestankar
        {
            get => _selectedHesabBestankar;
            set => SetProperty(ref _selectedHesabBestankar, value);
        }

        public Hesab? SelectedHesabVat
        {
            get => _selectedHesabVat;
            set => SetProperty(ref _selectedHesabVat, value);
        }

        public string? SelectedmablaghKolExcelColumn
        {
            get => _selectedmablaghKolExcelColumn;
            set => SetProperty(ref _selectedmablaghKolExcelColumn, value);
        }

        public string? SelectedTarikhExcelColumn
        {
            get => _selectedTarikhExcelColumn;
            set => SetProperty(ref _selectedTarikhExcelColumn, value);
        }

        public string? SelectedVat
        {
            get => _selectedVat;
            set => SetProperty(ref _selectedVat, value);
        }

        public string? SelectedSharhExcelColumn
        {
            get => _selectedSharhExcelColumn;
            set => SetProperty(ref _selectedSharhExcelColumn, value);
        }

        public ObservableCollection<Hesab> AllAccounts
        {
            get => _allAccounts;
            set => SetProperty(ref _allAccounts, value);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Awaits the whole query before assigning, so AllAccounts is replaced in one step and is
        /// an empty collection when no postable account exists.
        /// </summary>
        public async Task Initialize()
        {
            var allHesabs = await LoadAllHesabs();
            AllAccounts = new ObservableCollection<Hesab>(allHesabs);
        }
        /// <summary>
        /// Matches when the text is blank or appears, ignoring case, in the account's Title or
        /// Code; a null Title or Code counts as no match, and any object that is not a Hesab is
        /// rejected. For example, "fee" matches the Title "Bank Fees".
        /// </summary>
        private bool FilterHesab(object obj, string text)
        {
            if (obj is not Hesab hesab)
                return false;

            if (string.IsNullOrWhiteSpace(text))
                return true;

            return (hesab.Title?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) ||
                (hesab.Code?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        private async Task<List<Hesab>> LoadAllHesabs()
        {
            var companyId = _appState.CurrentCompanyId;
            var financialYearId = _appState.CurrentFinancialYearId;

            // Offers only accounts with IsActive and CanPost set, from the current company and
            // financial year, sorted by FullPath.
            var accounts = await _unitOfWork.Hesabs
             .Query()
             .Where(h =>
                 h.CompanyId == companyId &&
                 h.FinancialYearId == financialYearId &&
                 h.IsActive == true &&
                 h.CanPost == true)
             .OrderBy(h => h.FullPath)
             .ToListAsync();

            // When nothing is found, the user is warned and an empty list is returned instead of
            // an error.
            if (accounts is null || !accounts.Any())
            {
                CustomMessageBox.Show(
                    "برای شرکت و سال مالی انتخاب‌شده هنوز هیچ حسابی تعریف نشده است.\n" +
                    "لطفاً از طریق «مدیریت حساب‌ها» اقدام به تعریف حساب نمایید.\n" +
                    "توجه داشته باشید برای حساب‌هایی که می‌خواهید سند روی آن‌ها ثبت شود، گزینه‌ی «قابل ثبت سند» را فعال کنید.  ",
                    "عدم وجود حساب",
                    "W");
                return new List<Hesab>();
            }

            return accounts;
        }
        protected override void OnHeadersLoaded(IEnumerable<string> headers)
        {
        }

        protected override Task<bool> ValidateBeforeImportAsync()
        {
            // Cleared first so that a rate from an earlier attempt cannot survive once the box is
            // emptied.
            _vatValue = 0;

            // Catches text made only of spaces: it is not empty but is blank, so the user is told
            // to clear the box rather than having it read as no VAT.
            if (!string.IsNullOrEmpty(SelectedVat) && string.IsNullOrWhiteSpace(SelectedVat))
            {
                CMessageBox.Show(
                    "برای خالی کردن نرخ ارزش افزوده، از علامت × داخل کادر ورودی استفاده کنید.",
                    "", CMessageBoxButton.OK, "I");
                return Task.FromResult(false);

            }

            if (!string.IsNullOrWhiteSpace(SelectedVat))
            {
                // Accepts digits with an optional decimal point in invariant form: "9" gives 9 and
                // "9.5" gives 9.5, while "9,5", "-9" or " 9" fail. A failure leaves _vatValue at 0
                // and stops the import.
                if (!double.TryParse(SelectedVat, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _vatValue))
                {
                    CMessageBox.Show(
                        "نرخ ارزش افزوده را به فرمت عددی صحیح وارد کنید.\n" +
                        "مثال: 10.",
                        "", CMessageBoxButton.OK, "I");
                    return Task.FromResult(false);
                }
            }

            if (SelectedHesabBedehkar == null)
            {
                CMessageBox.Show(
                    "لطفاً حساب بدهکار را انتخاب کنید.",
                    "", CMessageBoxButton.OK, "I");
                return Task.FromResult(false);
            }

            if (SelectedHesabBestankar == null)
            {
                CMessageBox.Show(
                    "لطفاً حساب بستانکار را انتخاب کنید.",
                    "", CMessageBoxButton.OK, "I");
                return Task.FromResult(false);
            }

            // A positive rate needs a VAT account and a zero rate must have none, so the rate and
            // account agree whenever validation passes.
            if (_vatValue > 0 && SelectedHesabVat == null)
            {
                CMessageBox.Show(
                    "با توجه به اینکه نرخ ارزش افزوده وارد شده است، لطفاً حساب مالیات بر ارزش افزوده را نیز انتخاب کنید.",
                    "", CMessageBoxButton.OK, "I");
                return Task.FromResult(false);
            }

            if (_vatValue == 0 && SelectedHesabVat != null)
            {
                CMessageBox.Show(
                    "نرخ ارزش افزوده صفر است، لطفاً حساب مالیات بر ارزش افزوده را خالی بگذارید یا نرخ را اصلاح کنید.",
                    "", CMessageBoxButton.OK, "I");
                return Task.FromResult(false);
            }

            // Date and total columns are required; the Sharh column may stay unset.
            if (string.IsNullOrWhiteSpace(SelectedTarikhExcelColumn) || string.IsNullOrWhiteSpace(SelectedmablaghKolExcelColumn))
            {
                CMessageBox.Show(
                    "لطفاً ستون تاریخ و ستون مبلغ کل را انتخاب کنید.",
                    "", CMessageBoxButton.OK, "I");
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }
        protected override async Task<List<Sanad>> CreateSanadListAsync(IProgress<(int percent, string msg, string warnMsg, string errMsg)>? progress)
        {
            // The null-forgiving operators rely on validation having rejected missing date and
            // total columns and missing Bedehkar and Bestankar accounts; SharhSanadColumn and
            // hesabVat may be null.
            var mapping = new ExcelColumnMapping2col
            {
                TarikhSodorColumn = SelectedTarikhExcelColumn!,
                MablaghKolColumn = SelectedmablaghKolExcelColumn!,
                SharhSanadColumn = SelectedSharhExcelColumn

            };
            // vat carries the number parsed during validation, not the SelectedVat text.
            var hesabInfo = new ExcelHesabInfo2col
            {
                hesabBedehkar = SelectedHesabBedehkar!,
                hesabBestankar = SelectedHesabBestankar!,
                hesabVat = SelectedHesabVat,
                vat = _vatValue,
                FinancialYear = CurrentFinancialYear,
                FileType = FileType,
            };

            // 🔹 استفاده از سرویس جدید برای استخراج سند از Excel
            var exceltoSanadService = AppBootstrapper.ServiceProvider.GetRequiredService<IExcelToDocumentService>();

            // The service gets the file path and settings and reports through the given progress;
            // its list is returned as the result.
            return await exceltoSanadService.MakeSanadFromExcel2colWithProgressBarAsync(
            ExcelFilePath,
            mapping,
            hesabInfo,
            progress,
            IsForSales
            );

        }
        #endregion
    }

}
