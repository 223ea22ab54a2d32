/*
 * Builds a two-column trial balance for the company and financial year held in the application
 * state, and shows it one page at a time. InitializeAsync stores the level filter and the Unix
 * date range. LoadDataAsync then asks GetTrialBalance2ColAsync for the full list, copies the
 * current page into TrialBalance2ColItems and totals every row. GetTrialBalance2ColAsync loads
 * document rows, finds each row's ancestors by level through the ParentAccount chain and nets the
 * amounts per account. The page commands change CurrentPage and reload, while the PDF and Excel
 * commands rebuild the full list and pass all of it to the export helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Reports;
using Lantavia.Core.Models.pdf;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.Excel;
using Lantavia.UI.Helper.Pdf;




namespace Lantavia.UI.ViewModels.Reports.TrialBalance;

    /// <summary>
    /// Paging, totals and exports all read LevelFilter, FromDateUnix and ToDateUnix, so
    /// InitializeAsync must set them before the first load.
    /// </summary>
    public class ShowTrialBalance2ColumnsViewModel : NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;
        
        public long FromDateUnix { get; set; }
        public long ToDateUnix { get; set; }
        /// <summary>
        /// GetTrialBalance2ColAsync replaces any value other than the four in the trailing comment
        /// with "All".
        /// </summary>
        public string LevelFilter { get; set; } // "Kol", "Moein", "Tafsili", "All"
        
        
         public ObservableCollection<TrialBalance2Col> TrialBalance2ColItems { get; set; }
            /// <summary>
            /// Rows per page; LoadDataAsync divides the full row count by this value to get
            /// TotalPages and to compute the Skip offset.
            /// </summary>
            public int PageSize { get; set; } = 20;

            /// <summary>
            /// Starts at 1, and both CanGoPrev and the Skip offset in LoadDataAsync treat 1 as the
            /// first page.
            /// </summary>
            private int _currentPage = 1;
            
            /// <summary>
            /// Leaves the services, the collection and the commands unset; only the four-argument
            /// constructor prepares them.
            /// </summary>
            public ShowTrialBalance2ColumnsViewModel()
        {
        }
        
                public ShowTrialBalance2ColumnsViewModel(
                    IUnitOfWork unitOfWork,
                    IApplicationStateService appState,
                    IFinancialYearService financialYearService,
                    IMyCompanyService companyService)
                { 
                    _unitOfWork = unitOfWork;
                    _appState = appState;
                    _companyService = companyService;
                    _financialYearService = financialYearService;

                    // The collection is created once here and is afterwards only cleared and
                    // refilled, so a bound view keeps the same instance.
                    TrialBalance2ColItems = new ObservableCollection<TrialBalance2Col>();
                    // CanGoNext and CanGoPrev are re-queried only when UpdatePaginationCommands
                    // raises CanExecuteChanged, which happens after each load.
                    NextPageCommand = new RelayCommand(NextPage, CanGoNext);
                    PrevPageCommand = new RelayCommand(PrevPage, CanGoPrev);
                    ExportPdfCommand = new AsyncRelayCommand(GenerateTrialBalance2ColPdfAsync);
                    ExportExcelCommand = new AsyncRelayCommand(GenerateTrialBalance2ColExcelAsync);
                    

                    
                }
                public ICommand NextPageCommand { get; }
                public ICommand PrevPageCommand { get; }
        
                public ICommand ExportPdfCommand { get; }
                public ICommand ExportExcelCommand { get; }
        
                private async void NextPage()
                {
                    // The bound is checked again before moving, so a direct call past the last
                    // page changes nothing.
                    if (CanGoNext())
                    {
                        CurrentPage++;
                        // LoadDataAsync keeps no cached list, so every page change queries the
                        // database and rebuilds all rows before taking the new page.
                        await LoadDataAsync();
                    }
                }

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
                        // The change notification is raised only for a different value, so setting
                        // the same page does not update bindings.
                        if (_currentPage != value)
                        {
                            _currentPage = value;
                            OnPropertyChanged(nameof(CurrentPage));
                        }
                    }
                }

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
                /// With zero rows TotalPages is 0 while CurrentPage stays at 1, so both checks
                /// return false.
                /// </summary>
                private bool CanGoNext() => CurrentPage < TotalPages;
                private bool CanGoPrev() => CurrentPage > 1;
        
                private int _totalPages;
                private decimal _finalBedehkar;
               public decimal FinalBedehkar
        {
            get => _finalBedehkar;
            set
            {
                _finalBedehkar = value;
                OnPropertyChanged(nameof(FinalBedehkar));
            }
        }

        private decimal _finalBestankar;
        public decimal FinalBestankar
        {
            get => _finalBestankar;
            set
            {
                _finalBestankar = value;
                OnPropertyChanged(nameof(FinalBestankar));
            }
        }
        
        // متد کمکی برای بروزرسانی CanExecute فرمان‌های صفحه‌بندی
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
        private decimal _totalFinalBedehkarBalance;
        private decimal _totalFinalBestankarBalance;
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

        public decimal TotalFinalBedehkarBalance
        {
            get => _totalFinalBedehkarBalance;
            set => SetProperty(ref _totalFinalBedehkarBalance, value);
        }

        public decimal TotalFinalBestankarBalance
        {
            get => _totalFinalBestankarBalance;
            set => SetProperty(ref _totalFinalBestankarBalance, value);
        }

        /// <summary>
        /// Compares the two column totals within a tiny tolerance; totals of 1200.50 and 1200.50
        /// differ by 0, so the result is true.
        /// </summary>
        public bool IsBalance => Math.Abs(TotalFinalBedehkarBalance - TotalFinalBestankarBalance) < 0.00000001m;
        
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



        private bool _includeClosingSanad;
        /// <summary>
        /// When false, the query leaves out rows whose Sanad has NoeSanad equal to Closing.
        /// </summary>
        public bool IncludeClosingSanad
        {
            get => _includeClosingSanad;
            set => SetProperty(ref _includeClosingSanad, value);
        }

        public async Task InitializeAsync(string levelFilter, long fromDateUnix, long toDateUnix)
        {
            LevelFilter = levelFilter;
            FromDateUnix = fromDateUnix;
            ToDateUnix = toDateUnix;

            // The Persian date strings are for display only; the query and the exports use the
            // Unix values.
            StartDateShamsi = DateConverter.ConvertUnixToPersianDate(fromDateUnix);
            EndDateShamsi = DateConverter.ConvertUnixToPersianDate(toDateUnix);
            await LoadDataAsync();
        }

        private async Task LoadDataAsync()
        {
            // 1. پاک کردن داده‌های کنونی
            TrialBalance2ColItems.Clear();

            // 2. دریافت تمام داده‌ها
            var allItems = await GetTrialBalance2ColAsync();

            // 3. محاسبه صفحه‌بندی
            TotalPages = (int)Math.Ceiling((double)allItems.Count / PageSize);
            // Example: 45 rows with PageSize 20 give Ceiling(2.25) = 3 pages, and on page 3
            // Skip(40).Take(20) returns the last 5 rows.
            var pagedItems = allItems.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();

            // 4. پر کردن ObservableCollection برای نمایش
            foreach (var item in pagedItems)
            {
                // Only the current page goes into the collection, but the totals below are summed
                // over every row.
                TrialBalance2ColItems.Add(item);
            }

            // 5. بروزرسانی وضعیت دکمه‌های صفحه‌بندی
            UpdatePaginationCommands();

            // 6. محاسبه مجموع بدهکار و بستانکار
            TotalFinalBedehkarBalance = allItems.Sum(x => x.FinalBedehkar);
            // With LevelFilter "All" each row appears once for every level it belongs to, so these
            // sums count its amount at each of those levels.
            TotalFinalBestankarBalance = allItems.Sum(x => x.FinalBestankar);
        }

        private Hesab GetAncestorByLevel(Hesab account, HesabLevel desiredLevel)
        {
            // The walk starts with the account itself, so an account already at desiredLevel is
            // returned directly; it returns null if the chain ends without a match.
            var current = account;
            while (current != null)
            {
                if (current.Level == desiredLevel) return current;
                // The query in GetTrialBalance2ColAsync loads this chain up to three ParentAccount
                // steps above each row's Hesab.
                current = current.ParentAccount;          // نیازمند Include در کوئری
            }
            return null;
        }

        public  async Task<System.Collections.Generic.List<TrialBalance2Col>> GetTrialBalance2ColAsync()
        {

            try
            {
                // Throwing here leads to the catch below, so the caller receives an empty list
                // after the error box.
                if (FromDateUnix > ToDateUnix)
                    throw new ArgumentException("تاریخ شروع نمی‌تواند بزرگ‌تر از تاریخ پایان باشد.");

                var validLevelFilters = new[] { "Moein", "Kol", "Tafsili", "All" };
                // The property itself is overwritten, so exports run after this call also see
                // "All".
                if (!validLevelFilters.Contains(LevelFilter))
                    LevelFilter = "All";

                // گام ۱: واکشی همهٔ ردیف‌های مربوط به دوره مالی (همه سابقه)
                int companyId = _appState.CurrentCompanyId;
                int financialYearId = _appState.CurrentFinancialYearId;
                // Rows are filtered only by company, financial year, the closing-document flag and
                // the upper bound ToDateUnix, so the balances include every entry dated up to that
                // point.
                var itemsQuery = _unitOfWork.SanadItems.Query()
                    .AsNoTracking()
                    .Include(r => r.Sanad)
                    .Include(r => r.Hesab)
                    .ThenInclude(h => h.ParentAccount)
                    .ThenInclude(p => p.ParentAccount)
                    .ThenInclude(pp => pp.ParentAccount)  // برای پیدا کردن Kol از Tafsili
                    .Where(r => r.Sanad.CompanyId == companyId &&
                                r.Sanad.FinancialYearId == financialYearId
                                && (IncludeClosingSanad || r.Sanad.NoeSanad != NoeSanadEnum.Closing)
                                && r.Sanad.TarikhSanadUnix <= ToDateUnix);
                var items = await itemsQuery.ToListAsync();

                // گام ۲: نرمال‌سازی به محاسباتی (در حافظه)
                var enriched = items.Select(r => new
                {
                    Row = r,
                    Kol = GetAncestorByLevel(r.Hesab, HesabLevel.Kol) ?? (r.Hesab.Level == HesabLevel.Kol ? r.Hesab : null),
                    Moein = GetAncestorByLevel(r.Hesab, HesabLevel.Moein) ?? (r.Hesab.Level == HesabLevel.Moein ? r.Hesab : null),
                    Tafsili = r.Hesab.Level >= HesabLevel.Tafsili ? r.Hesab : null
                }).ToList();

                // گام ۳: گروه‌بندی و تجمیع بر اساس سطح
                var list = new List<TrialBalance2Col>();

                // The selector takes dynamic because the enriched rows are an anonymous type. Rows
                // whose selected account is null are skipped, and the rest are grouped by account
                // Id, Code and Title, so all rows of one account merge into one total.
                void AddGroups(string levelName, Func<dynamic, Hesab> selector)
                {
                            // Group-by با کد حساب برای جلوگیری از ناسازگاری صورت حساب / ستون ها
                            var aggregated = enriched
                                .Where(x => selector(x) != null)
                                .GroupBy(x => new { selector(x).Id, selector(x).Code, selector(x).Title })
                                .Select(g => new
                                {
                                    g.Key.Code,
                                    g.Key.Title,
                                    TotalBedehkar = g.Sum(x => x.Row.MablaghBedehkar),
                                    TotalBestankar = g.Sum(x => x.Row.MablaghBestankar)
                                })
                                .ToList();


                    // Each account is netted into one column. Example: Bedehkar 500 and Bestankar
                    // 800 give -300, so FinalBedehkar is 0 and FinalBestankar is 300. Equal sums
                    // give 0 in both columns, and the Where below drops that row.
                    var addends = aggregated
                        .Select(g => new TrialBalance2Col
                        {
                            Code = g.Code,
                            Title = g.Title,
                            FinalBedehkar = (g.TotalBedehkar - g.TotalBestankar) > 0
                                            ? (g.TotalBedehkar - g.TotalBestankar) : 0,
                            FinalBestankar = (g.TotalBedehkar - g.TotalBestankar) < 0
                                            ? Math.Abs(g.TotalBedehkar - g.TotalBestankar) : 0,
                            Level = levelName
                        })
                        .Where(t => t.FinalBedehkar != 0 || t.FinalBestankar != 0)
                        .ToList();

                    list.AddRange(addends);
                }

                // Every call reads the same enriched rows, so with "All" one row adds to its
                // Moein, Kol and Tafsili groups.
                if (LevelFilter == "Moein" || LevelFilter == "All")
                    AddGroups("معین", x => x.Moein);
                if (LevelFilter == "Kol"   || LevelFilter == "All")
                    AddGroups("کل", x => x.Kol);
                if (LevelFilter == "Tafsili" || LevelFilter == "All")
                    AddGroups("تفصیلی", x => x.Tafsili);

                // مرتب‌سازی بر اساس کد و تثبیت خروجی
                return list.OrderBy(r => r.Code).ToList();
            }
            catch (Exception ex)
            {
                // The message goes to the debug output, and the user sees only the generic dialog
                // below.
                Debug.WriteLine($"خطا در دریافت تراز: {ex.Message}");
                MessageBox.Show(
                    "خطایی در دریافت تراز رخ داد. لطفاً با پشتیبانی تماس بگیرید.",
                    "خطا",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // An empty list stands for failure, so LoadDataAsync shows an empty grid with zero
                // totals and the exports show their no-data warning.
                return new List<TrialBalance2Col>();
            }
        }
        
        
        /// <summary>
/// تولید گزارش تراز آزمایشی به فرمت PDF
/// </summary>
private async Task GenerateTrialBalance2ColPdfAsync()
{
    // The export stops before any query if DateValidationManager rejects the dates, and the
    // argument is passed into the message it shows.
    if (!DateValidationManager.EnsureValidDate())
    {
        DateValidationManager.ShowMessage("خروجی Pdf");
        return;
    }
    
    // The exports rebuild the full list instead of reading TrialBalance2ColItems, which holds only
    // the current page.
    var allItems = await GetTrialBalance2ColAsync();
    
    
    // After a load error GetTrialBalance2ColAsync returns an empty list, so the user sees this
    // warning after the error dialog.
    if (allItems == null || !allItems.Any())
    {
        MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.",
            "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning);
        return;
    }

    // The PDF receives totals summed over the whole list, matching how LoadDataAsync computes
    // TotalFinalBedehkarBalance and TotalFinalBestankarBalance.
    try
    {
        // تولید فایل PDF
        await PdfService.CreateTrialBalance2ColPdfAsync(
            allItems.ToList(),
            allItems.Sum(x => x.FinalBedehkar),
            allItems.Sum(x => x.FinalBestankar),
            FromDateUnix,
            ToDateUnix,
        LevelFilter,
            CurrentCompany,
            CurrentFinancialYear,
            true);

        var headerInfo = new PdfReportHeaderInfo
        {
            Title = "تراز آزمایشی دو ستونی",
            Company = CurrentCompany,
            FinancialYear = CurrentFinancialYear,
            FromDate = FromDateUnix,
            ToDate = ToDateUnix,
            LevelFilter = LevelFilter
        };
    }
    catch (Exception ex)
    {
        // Interpolating ex calls its ToString, so the dialog shows the full exception text with
        // its stack trace.
        MessageBox.Show($"خطا در تولید PDF تراز آزمایشی\n{ex}", "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
private async Task GenerateTrialBalance2ColExcelAsync()
{
    // Same date check as the PDF export, with its own action text for the message.
    if (!DateValidationManager.EnsureValidDate())
    {
        DateValidationManager.ShowMessage("خروجی Excel");
        return;
    }
    
    var allItems = await GetTrialBalance2ColAsync();
    
    
    if (allItems == null || !allItems.Any())
    {
        System.Windows.MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.",
                        "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
    }

    try
    {
        // Only the row list is passed; the Excel helper receives no dates, filter, company or
        // totals.
        await ExcelService.CreateTrialBalance2ColExcelAsync(
            allItems.ToList());
    }
    catch (Exception ex)
    {
        // Errors here go through CustomMessageBox, unlike the WPF MessageBox used elsewhere in
        // this class.
        CustomMessageBox.ShowDialog($"خطا در تولید PDF تراز آزمایشی\n{ex}", "خطا", "E");
    }
}
}
