/*
 * Builds the account-balance list behind the MandeNameh window and exports it to PDF or Excel. The
 * caller sets CurrentCompany, CurrentFinancialYear and IncludeClosingSanad, then calls
 * InitializeAsync. InitializeAsync stores the date range, makes the display date strings and runs
 * LoadDataAsync. LoadDataAsync reads the accounts and their sanad item amounts for the current
 * company and financial year, nets each account, and fills AccountBalances and the two totals. The
 * export commands read AccountBalances as it stands at that moment.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.General;
using Lantavia.Core.Models.pdf;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.Excel;
using IOPath = System.IO.Path;
using IOFile = System.IO.File;
using Lantavia.UI.Helper.PdfNew;

namespace Lantavia.UI.ViewModels.Reports.Profit_LossAndMande
{
    /// <summary>
    /// ViewModel برای مانده‌نامه حساب‌ها
    /// </summary>
    public class MandeNamehViewModel : NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Supplies the company and financial-year ids that LoadDataAsync filters by; the
        /// CurrentCompany and CurrentFinancialYear properties are not used for this.
        /// </summary>
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        /// <summary>
        /// This parameterless constructor leaves the services, AccountBalances and both commands
        /// unassigned.
        /// </summary>
        public MandeNamehViewModel() { }

        public MandeNamehViewModel(
            IUnitOfWork unitOfWork,
            IApplicationStateService appState,
            IFinancialYearService financialYearService,
            IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _financialYearService = financialYearService;
            _companyService = companyService;

            // The collection is created once here and cleared on each load, so views bound to it
            // keep the same instance.
            AccountBalances = new ObservableCollection<AccountBalanceItem>();
            ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
            ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        }

        /// <summary>
        /// FromDateUnix goes only to StartDateShamsi and the PDF header; the sanad query applies
        /// only the end date.
        /// </summary>
        public long FromDateUnix { get; set; }
        public long ToDateUnix { get; set; }
        public ObservableCollection<AccountBalanceItem> AccountBalances { get; set; }
        public string StartDateShamsi { get; set; } = null!;
        public string EndDateShamsi { get; set; } = null!;

        private decimal _totalBedehkar;
        /// <summary>
        /// Holds the sum of the Bedehkar column of the listed rows, which are already netted per
        /// account, not the sum of the raw debit amounts.
        /// </summary>
        public decimal TotalBedehkar
        {
            get => _totalBedehkar;
            set => SetProperty(ref _totalBedehkar, value);
        }

        private decimal _totalBestankar;
        public decimal TotalBestankar
        {
            get => _totalBestankar;
            set => SetProperty(ref _totalBestankar, value);
        }

        // ---------- دوره مالی / شرکت ----------
        private FinancialYear? _currentFinancialYear;
        public FinancialYear? CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }

        private MyCompany? _currentCompany;
        public MyCompany? CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }

        /// <summary>
        /// The sanad query reads this value when it runs, so it must be set before InitializeAsync.
        /// </summary>
        private bool _includeClosingSanad; 
        public bool IncludeClosingSanad
        {
            get => _includeClosingSanad;
            set => SetProperty(ref _includeClosingSanad, value);
        }

        // ---------- Commands ----------
        public ICommand ExportPdfCommand { get; }
        public ICommand ExportExcelCommand { get; }



        // ---------- سازنده / لود داده ----------
        public async Task InitializeAsync(long fromDateUnix, long toDateUnix)
        {
            // The range is stored before loading because the PDF export later reads these
            // properties for its header.
            FromDateUnix = fromDateUnix;
            ToDateUnix = toDateUnix;

            StartDateShamsi = Helper.DateConverter.ConvertUnixToPersianDate(fromDateUnix);
            EndDateShamsi = Helper.DateConverter.ConvertUnixToPersianDate(toDateUnix);

            await LoadDataAsync(fromDateUnix, toDateUnix);
        }

        /// <summary>
        /// Loads both lists into memory, then groups the sanad items by account in C#. Accounts are
        /// netted one by one, and the result replaces the contents of AccountBalances.
        /// </summary>
        private async Task LoadDataAsync(long fromDateUnix, long toDateUnix)
        {
            AccountBalances.Clear();

            int companyId = _appState.CurrentCompanyId;
            // Both queries filter on these ids. The item query also skips Closing sanads unless
            // IncludeClosingSanad is true. It takes every item dated up to toDateUnix with no
            // lower bound, so the balances are cumulative from the start of the year.
            int financialYearId = _appState.CurrentFinancialYearId;

            // Load all accounts for the financial year
            var allAccounts = await _unitOfWork.Hesabs.Query()
                .Where(h => h.CompanyId == companyId && h.FinancialYearId == financialYearId)
                .Select(h => new HesabInfo
                {
                    Id = h.Id,
                    Code = h.Code,
                    Title = h.Title
                })
                .ToListAsync();

            // Load relevant SanadItems (from start to ToDateUnix)
            var sanadItems = await _unitOfWork.SanadItems.Query()
                .Where(r => r.Sanad.CompanyId == companyId &&
                            r.Sanad.FinancialYearId == financialYearId &&
                            (IncludeClosingSanad  || r.Sanad.NoeSanad != NoeSanadEnum.Closing) &&
                            r.Sanad.TarikhSanadUnix <= toDateUnix)
                .Select(r => new SanadItemSummary
                {
                    HesabId = r.HesabId,
                    MablaghBedehkar = r.MablaghBedehkar,
                    MablaghBestankar = r.MablaghBestankar
                })
                .ToListAsync();

            // Calculate balances
            var balanceItems = new List<AccountBalanceItem>();
            foreach (var acc in allAccounts)
            {
                // Filters the in-memory item list for this account; accounts whose ids never occur
                // in the items are skipped on the next line.
                var accountItems = sanadItems.Where(x => x.HesabId == acc.Id).ToList();
                if (!accountItems.Any()) continue;

                decimal totalBedehkar = accountItems.Sum(x => x.MablaghBedehkar);
                decimal totalBestankar = accountItems.Sum(x => x.MablaghBestankar);

                // Example: debits 500 and credits 800 give a net of -300, so Bestankar becomes
                // 300, Bedehkar stays 0, and Balance keeps the signed -300.
                decimal netBalance = totalBedehkar - totalBestankar;

                decimal bedehkarBalance = 0;
                decimal bestankarBalance = 0;

                if (netBalance > 0)
                    bedehkarBalance = netBalance;
                else if (netBalance < 0)
                    bestankarBalance = Math.Abs(netBalance);

                // An account whose debits and credits are equal, such as 400 and 400, nets to 0
                // and gets no row.
                if (bedehkarBalance != 0 || bestankarBalance != 0)
                {
                    balanceItems.Add(new AccountBalanceItem
                    {
                        Code = acc.Code,
                        Title = acc.Title,
                        Bedehkar = bedehkarBalance,
                        Bestankar = bestankarBalance,
                        Balance = netBalance
                    });
                }
            }

            // Order by hesab code
            balanceItems = balanceItems.OrderBy(x => x.Code).ToList();

            // Items are added one by one so the ObservableCollection raises a change for each row
            // it gains.
            foreach (var item in balanceItems)
                AccountBalances.Add(item);

            // The totals come from the netted rows. In the example above, the account adds 0 to
            // TotalBedehkar and 300 to TotalBestankar.
            TotalBedehkar = balanceItems.Sum(x => x.Bedehkar);
            TotalBestankar = balanceItems.Sum(x => x.Bestankar);
        }

        private async Task ExportPdfAsync()
        {
            // If the shared date check fails, its message is shown with this export's label and no
            // file is made.
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Pdf");
                return;
            }

            // The null check also covers an instance built with the parameterless constructor,
            // where AccountBalances is never created.
            if (AccountBalances == null || !AccountBalances.Any())
            {
                MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.", "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // The header takes the company and financial year set by the caller, and the
                // stored date range.
                PdfReportHeaderInfo headerInfo = new()
                {
                    Title = "مانده نامه",
                    Company = CurrentCompany,
                    FinancialYear = CurrentFinancialYear,
                    FromDate = FromDateUnix,
                    ToDate = ToDateUnix
                };
                // Passes a new list holding the current rows, so the export gets its own list
                // instead of the bound collection.
                PdfServices.CreateAccountBalancesPdf(  AccountBalances.ToList(), headerInfo);
            }
            catch (Exception ex)
            {
                // Any exception is shown in a message box with its full text, and the window stays
                // open.
                MessageBox.Show($"خطا در تولید PDF تراز آزمایشی شش ستونی\n{ex}", "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async Task ExportExcelAsync()
        {
            // Runs the same date and empty-data checks as the PDF export before writing the Excel
            // file.
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Excel");
                return;
            }

            if (AccountBalances == null || !AccountBalances.Any())
            {
                MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.", "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Sends the current rows as a separate list and waits for the Excel file to
                // finish.
                await ExcelService.CreateAccountBalanceExcelAsync(AccountBalances.ToList());
            }
            catch (Exception ex)
            {
                // A failed export is reported through CustomMessageBox with the exception text.
                CustomMessageBox.ShowDialog($"خطا در تولید PDF تراز آزمایشی\n{ex}", "خطا", "E");
            }
            
        }
    }
}
