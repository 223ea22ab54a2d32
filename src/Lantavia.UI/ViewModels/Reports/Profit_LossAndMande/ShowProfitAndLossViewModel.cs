/*
 * Builds a profit and loss report for the current company and financial year over a Unix date
 * range, shows it page by page, and exports the full report to PDF or Excel. InitializeAsync
 * stores the range and display dates, then LoadDataAsync calls GetProfitAndLossOptimizedAsync,
 * which queries posted sanad items, keeps the income and expense ones, and nets them per grouping
 * account. It then appends total rows. Paging only slices that finished list in memory, so every
 * page turn repeats the full query. The export commands call the same builder again and hand the
 * whole list, totals included, to the PDF or Excel helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.pdf;
using Lantavia.Core.Models.Reports;
using Lantavia.UI.Helper;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.Excel;
using Lantavia.UI.Helper.PdfNew;

namespace Lantavia.UI.ViewModels.Reports.Profit_LossAndMande
{
    public class ShowProfitAndLossViewModel : NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        /// <summary>
        /// Inclusive lower bound of the report range in Unix time, set by InitializeAsync and read
        /// by every load and export.
        /// </summary>
        public long FromDateUnix { get; set; }
        /// <summary>
        /// Inclusive upper bound; a value below FromDateUnix makes the report builder throw
        /// ArgumentException.
        /// </summary>
        public long ToDateUnix { get; set; }
        public ObservableCollection<ProfitAndLoss> ProfitAndLossItems { get; set; }
        /// <summary>
        /// Rows per page when slicing the report; a new value only takes effect on the next
        /// LoadDataAsync.
        /// </summary>
        public int PageSize { get; set; } = 20;
        private int _currentPage = 1;
        /// <summary>
        /// Leaves the services, commands and ProfitAndLossItems unset.
        /// </summary>
        public ShowProfitAndLossViewModel()
        {
        }

        public ShowProfitAndLossViewModel(
            IUnitOfWork unitOfWork,
            IApplicationStateService appState,
            IFinancialYearService financialYearService,
            IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;

            ProfitAndLossItems = new ObservableCollection<ProfitAndLoss>();

            // Each paging command pairs its action with a guard; UpdatePaginationCommands must run
            // after TotalPages changes so bound buttons re-check the guard.
            NextPageCommand = new RelayCommand(NextPage, CanGoNext);
            PrevPageCommand = new RelayCommand(PrevPage, CanGoPrev);

            // Both exports run asynchronously and rebuild the whole report instead of reusing the
            // visible page.
            ExportPdfCommand = new AsyncRelayCommand(GenerateProfitAndLossPdfAsync);
            ExportExcelCommand = new AsyncRelayCommand(GenerateProfitAndLossExcelAsync);

        }
        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }
        public ICommand ExportPdfCommand { get; }
        public ICommand ExportExcelCommand { get; }

        /// <summary>
        /// Re-checks the guard because the command may fire before CanExecute is re-evaluated; the
        /// page is advanced before reloading so LoadDataAsync slices the new page.
        /// </summary>
        private async void NextPage()
        {
            if (CanGoNext())
            {
                CurrentPage++;

                await LoadDataAsync();
            }
        }

        /// <summary>
        /// Mirror of NextPage: moves back one page, never below 1, then reloads.
        /// </summary>
        private async void PrevPage()
        {
            if (CanGoPrev())
            {
                CurrentPage--;
                await LoadDataAsync();

            }
        }

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                if (_currentPage != value)
                {
                    _currentPage = value;
                    OnPropertyChanged(nameof(CurrentPage));
                }
            }
        }

        private int _totalPages;
        public int TotalPages
        {
            get => _totalPages;
            set
            {
                if (_totalPages != value)
                {
                    _totalPages = value;
                    OnPropertyChanged(nameof(TotalPages));
                }
            }
        }

        /// <summary>
        /// With an empty report TotalPages is 0, so 1 &lt; 0 is false and Next stays disabled.
        /// </summary>
        private bool CanGoNext() => CurrentPage < TotalPages;
        private bool CanGoPrev() => CurrentPage > 1;
        private decimal _totalBedehkar;
        public decimal TotalBedehkar
        {
            get => _totalBedehkar;
            set
            {
                _totalBedehkar = value;
                OnPropertyChanged(nameof(TotalBedehkar));
            }
        }

        private decimal _totalBestankar;
        public decimal TotalBestankar
        {
            get => _totalBestankar;
            set
            {
                _totalBestankar = value;
                OnPropertyChanged(nameof(TotalBestankar));
            }
        }
        /// <summary>
        /// Tells bound controls to re-query CanGoNext and CanGoPrev after a load changes the page
        /// count.
        /// </summary>
        private void UpdatePaginationCommands()
        {
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
        private string _startDateShamsi;
        private string _endDateShamsi;
        private Hesab _selectedHesab;
        private decimal _openingBalance;
        private decimal _closingBalance;
        private decimal _totalAllBedehkar;
        private decimal _totalAllBestankar;
        private FinancialYear _currentFinancialYear;
        private MyCompany _currentCompany;

        public string StartDateShamsi
        {
            get => _startDateShamsi;
            set => SetProperty(ref _startDateShamsi, value);
        }

        public string EndDateShamsi
        {
            get => _endDateShamsi;
            set => SetProperty(ref _endDateShamsi, value);
        }

        public Hesab SelectedHesab
        {
            get => _selectedHesab;
            set => SetProperty(ref _selectedHesab, value);
        }

        public decimal OpeningBalance
        {
            get => _openingBalance;
            set => SetProperty(ref _openingBalance, value);
        }

        public decimal ClosingBalance
        {
            get => _closingBalance;
            set => SetProperty(ref _closingBalance, value);
        }
        public decimal TotalAllBedehkar
        {
            get => _totalAllBedehkar;
            set => SetProperty(ref _totalAllBedehkar, value);
        }

        public decimal TotalAllBestankar
        {
            get => _totalAllBestankar;
            set => SetProperty(ref _totalAllBestankar, value);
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

        /// <summary>
        /// When true, closing sanads are counted in the report; opening sanads are excluded either
        /// way.
        /// </summary>
        private bool _includeClosingSanad;
        public bool IncludeClosingSanad
        {
            get => _includeClosingSanad;
            set => SetProperty(ref _includeClosingSanad, value);
        }

        /// <summary>
        /// Sets the range, converts both ends to Persian date strings for display, and loads the
        /// page held in CurrentPage.
        /// </summary>
        public async Task InitializeAsync(long fromDateUnix, long toDateUnix)
        {
            FromDateUnix = fromDateUnix;
            ToDateUnix = toDateUnix;


            StartDateShamsi = DateConverter.ConvertUnixToPersianDate(fromDateUnix);
            EndDateShamsi = DateConverter.ConvertUnixToPersianDate(toDateUnix);


            await LoadDataAsync();
        }



        /// <summary>
        /// Clears the visible rows first so the grid is empty while the query runs, then fills only
        /// the current page.
        /// </summary>
        private async Task LoadDataAsync()
        {
            ProfitAndLossItems.Clear();

            var allItems = await GetProfitAndLossOptimizedAsync(FromDateUnix, ToDateUnix);

            // Counts the appended total rows too; for example 42 detail lines plus 3 total rows
            // give 45 items and ceil(45 / 20.0) = 3 pages, with the totals on the last page.
            TotalPages = (int)Math.Ceiling(allItems.Count / (double)PageSize);

            // Page 2 with PageSize 20 skips 20 items and takes the next 20; a page past the end
            // yields an empty list.
            var pagedItems = allItems
                .Skip((CurrentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();

            foreach (var item in pagedItems)
                ProfitAndLossItems.Add(item);

            UpdatePaginationCommands();
        }
        /// <summary>
        /// Validates the range, loads matching sanad items, keeps income and expense ones, nets
        /// them per grouping account, and appends a separator, a grand total and a net result row.
        /// </summary>
        public async Task<List<ProfitAndLoss>> GetProfitAndLossOptimizedAsync(long fromUnix, long toUnix)
        {
            if (fromUnix > toUnix)
                throw new ArgumentException("تاریخ شروع نمی‌تواند بزرگ‌تر از تاریخ پایان باشد.");

            // Company and financial year come from application state at call time, not from the
            // arguments.
            var companyId = _appState.CurrentCompanyId;
            var financialYearId = _appState.CurrentFinancialYearId;

            // ==================== ۱. حساب‌های سیستمی سود و زیان ====================
            var systemGroups = await _unitOfWork.AccountGroups
                .Query()
                .Where(g => g.SystemType.HasValue)
                .ToListAsync();

            // ==================== ۲. Dictionary برای تشخیص سریع حساب‌های سودوزیان ====================
            var systemGroupDict = systemGroups.ToDictionary(g => g.Id, g => g);

            // A system group attached directly to the account decides the answer: only Daramad or
            // Hazineh pass, even if the effective group is marked ProfitLoss. The effective
            // group's statement type is consulted only when the account's own group is not a
            // system group.
            bool IsIncomeExpenseSanad(SanadItem r)
            {
                var h = r.Hesab;

                // ===== اول: از خود حساب =====
                if (h.AccountGroupId.HasValue && systemGroupDict.TryGetValue(h.AccountGroupId.Value, out var ownGroup))
                {
                    return ownGroup.SystemType == AccountGroupType.Daramad ||
                           ownGroup.SystemType == AccountGroupType.Hazineh;
                }

                // ===== دوم: فقط از گروه موثر =====
                if (h.AccountGroupEffective?.FinancialStatementType == FinancialStatementType.ProfitLoss)
                    return true;

                return false;
            }

            // Loads each item's sanad, account, account group, and the account's parent and
            // grandparent, which the ancestor walks below rely on.
            var sanadItemsQuery = _unitOfWork.SanadItems.Query(asNoTracking: true)
                .AsNoTracking()
                .Include(r => r.Sanad)
                .Include(r => r.Hesab)
                    .ThenInclude(h => h.AccountGroup)
                .Include(r => r.Hesab)
                    .ThenInclude(h => h.ParentAccount)
                        .ThenInclude(p => p.ParentAccount);

            // ==================== ۳. واکشی رکوردها ====================
            var allRows = await sanadItemsQuery
                .Where(r =>
                    r.Sanad.CompanyId == companyId &&
                    r.Sanad.FinancialYearId == financialYearId &&
                    r.Sanad.NoeSanad != NoeSanadEnum.Opening &&
                    (IncludeClosingSanad || r.Sanad.NoeSanad != NoeSanadEnum.Closing) && // 3 = سند اختتامي
                    r.Sanad.TarikhSanadUnix >= fromUnix &&
                    r.Sanad.TarikhSanadUnix <= toUnix &&
                    r.Hesab.IsActive &&
                    r.Hesab.CanPost)
                .ToListAsync();

            // No posted rows at all in the range returns an empty report without any message.
            if (!allRows.Any())
                return new List<ProfitAndLoss>();

            // Classification runs in memory because IsIncomeExpenseSanad is a local function that
            // the database query cannot translate.
            var rows = allRows.Where(IsIncomeExpenseSanad).ToList();

            if (!rows.Any())
            {
                if (allRows.Any())
                {
                    // The warning appears only when rows exist but none are classified as income
                    // or expense.
                    CMessageBox.Show(
                        "⚠️ هیچ حساب درآمد یا هزینه‌ای برای محاسبه سود و زیان یافت نشد.\n\n" +
                        "لطفاً در بخش «مدیریت حساب ← ثبت حساب‌ها» دکمه «اعتبارسنجی درخت حساب‌ها» را اجرا کنید.\n\n" +
                        "همچنین اطمینان حاصل کنید که برای حساب‌های درآمد و هزینه سند ثبت شده باشد.",
                        "عدم امکان محاسبه سود و زیان", CMessageBoxButton.OK, "W", null);
                }

                return new List<ProfitAndLoss>();
            }

            // ==================== ۴. محاسبه کلیه اقلام داخلی ====================
            var rowsWithHesab = rows.Select(r =>
            {
                var h = r.Hesab;
                // GetAncestorByLevel returns null when no Kol level is reached, and the Kol code
                // and title then become empty strings.
                var kol = GetAncestorByLevel(h, HesabLevel.Kol);
                var effective = GetEffectiveGroupingAccount(h);
                return new { Row = r, Hesab = h, Kol = kol, Effective = effective };
            }).ToList();

            // The key includes the effective account's Id, so each grouping account yields one
            // report line, with its Kol code and title carried along for sorting.
            var detailedPL = rowsWithHesab
                .GroupBy(x => new
                {
                    x.Effective.Id,
                    x.Effective.Code,
                    x.Effective.FullPath,
                    KolCode = x.Kol?.Code,
                    KolTitle = x.Kol?.Title,
                    x.Effective.Level
                })
                .Select(g =>
                {
                    // محاسبه جمع درآمد و هزینه به صورت "مانده خالص" برای جلوگیری از تداخل سرفصل‌ها
                    decimal income = 0m;
                    decimal expense = 0m;

                    foreach (var item in g)
                    {
                        // Rows whose effective group is Daramad add Bestankar minus Bedehkar to
                        // income, and all others add Bedehkar minus Bestankar to expense. For
                        // example, 500 and 100 on an income row add 400, while 300 Bedehkar and 50
                        // Bestankar on another row add 250 to expense.
                        if (IsIncomeGroup(item.Hesab))
                            income += (item.Row.MablaghBestankar - item.Row.MablaghBedehkar);
                        else
                            expense += (item.Row.MablaghBedehkar - item.Row.MablaghBestankar);
                    }

                    return new ProfitAndLoss
                    {
                        Code = g.Key.Code,
                        FullPath = g.Key.FullPath,
                        Level = g.Key.Level == HesabLevel.Kol ? "کل" : "معین",
                        Income = income,
                        Expense = expense,
                        KolCode = g.Key.KolCode ?? "",
                        KolTitle = g.Key.KolTitle ?? ""
                    };
                })
                .Where(x => x.Income != 0 || x.Expense != 0)
                .OrderBy(x => x.KolCode) // مرتب‌سازی بر اساس سرفصل
                .ThenBy(x => x.Code, StringComparer.Ordinal)
                .ToList();

            // ==================== ۵. جمع‌های کل محاسبات از اقلام جزئی (برای تطابق دقیق با مجموع ستون‌ها) ====================
            decimal totalIncome = detailedPL.Sum(x => x.Income);
            decimal totalExpense = detailedPL.Sum(x => x.Expense);
            decimal netProfit = totalIncome - totalExpense;

            // Copies the detail lines so that the separator and total rows, all flagged IsTotalRow
            // and with no Code, are added only at the end.
            var report = new List<ProfitAndLoss>(detailedPL);

            // ردیف جداکننده
            report.Add(new ProfitAndLoss
            {
                FullPath = "__________________________",
                Level = "-",
                IsTotalRow = true
            });

            // جمع کل
            report.Add(new ProfitAndLoss
            {
                FullPath = "جمع کل درآمدها و هزینه‌ها",
                Level = "-",
                Income = totalIncome,
                Expense = totalExpense,
                IsTotalRow = true
            });

            // سود یا زیان خالص دوره
            bool isProfit = netProfit >= 0;
            report.Add(new ProfitAndLoss
            {
                FullPath = isProfit ? "سود خالص دوره" : "زیان خالص دوره",
                Level = "-",
                Income = isProfit ? netProfit : 0,
                Expense = isProfit ? 0 : Math.Abs(netProfit),
                IsTotalRow = true
            });

            return report;
        }

        // ==================== Helper Functions ====================

        // از AccountGroupEffective استفاده می‌کنیم، نه AccountGroup مستقیم
        // چون Tafsili حساب‌هایی بدون گروه اختصاصی هستند و AccountGroupEffective
        // آن‌ها را به گروه والد (معین) می‌رساند
        private bool IsIncomeGroup(Hesab h) =>
            h.AccountGroupEffective?.SystemType == Lantavia.Core.Enums.AccountGroupType.Daramad;

        /// <summary>
        /// Climbs from a Tafsili account to its first non-Tafsili ancestor so detail accounts roll
        /// up under their parent. A Tafsili account with no parent is returned as is.
        /// </summary>
        private Hesab GetEffectiveGroupingAccount(Hesab hesab)
        {
            while (hesab.Level == HesabLevel.Tafsili && hesab.ParentAccount != null)
                hesab = hesab.ParentAccount;

            return hesab;
        }

        /// <summary>
        /// Walks the ParentAccount chain until the requested level is found, returning null if the
        /// chain ends first.
        /// </summary>
        private Hesab GetAncestorByLevel(Hesab hesab, HesabLevel target)
        {
            while (hesab != null)
            {
                if (hesab.Level == target) return hesab;
                hesab = hesab.ParentAccount;
            }
            return null;
        }

        private async Task GenerateProfitAndLossPdfAsync()
        {
            // A failed date check shows a message naming this export and stops before any query
            // runs.
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Pdf");
                return;
            }
            // ==================== ۱. واکشی داده از متد محاسبه کننده دقیق UI ====================
            var profitAndLossItems = await GetProfitAndLossOptimizedAsync(FromDateUnix, ToDateUnix);
            if (profitAndLossItems == null || !profitAndLossItems.Any())
            {
                MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.", "هشدار", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // ==================== ۲. تولید فایل PDF ====================
            try
            {
                // Header company and financial year come from CurrentCompany and
                // CurrentFinancialYear, which this class only stores.
                var headerInfo = new PdfReportHeaderInfo
                {
                    Title = "سود و زیان",
                    Company = CurrentCompany,
                    FinancialYear = CurrentFinancialYear,
                    FromDate = FromDateUnix,
                    ToDate = ToDateUnix
                };

                PdfServices.CreateProfitAndLossPdf(profitAndLossItems, headerInfo);
            }
            catch (Exception ex)
            {
                // Any exception from PDF generation is caught and its full text shown, so the
                // command itself does not fault.
                MessageBox.Show(
                    $"خطا در تولید PDF سود و زیان\n{ex}",
                    "خطا",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same flow as the PDF export, but it writes the full report through ExcelService and
        /// warns with CMessageBox when the report is empty.
        /// </summary>
        private async Task GenerateProfitAndLossExcelAsync()
        {
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Excel");
                return;
            }

            // ==================== ۱. واکشی داده از متد محاسبه کننده دقیق UI ====================
            var profitAndLossItems = await GetProfitAndLossOptimizedAsync(FromDateUnix, ToDateUnix);
            if (profitAndLossItems == null || !profitAndLossItems.Any())
            {
                CMessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.", "هشدار",
                    CMessageBoxButton.OK, "W");
                return;
            }

            // ==================== ۲. تولید فایل Excel ====================
            try
            {
                // Catches exceptions only from the Excel step; an error while building the report
                // above is not caught here.
                await ExcelService.CreateProfitAndLossExcelAsync(profitAndLossItems.ToList());
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در تولید PDF تراز آزمایشی\n{ex}", "خطا", "E");
            }
        }
    }
}
