/*
 * Builds a four-column trial balance for the current company and financial year, shows it one page
 * at a time and exports it. InitializeAsync stores the level filter and the Unix date range,
 * converts both dates for display and calls LoadDataAsync. LoadDataAsync calls
 * GetTrialBalance4ColAsync, copies one PageSize slice into TrialBalance4ColItems and sums the
 * whole list into the Total properties. GetTrialBalance4ColAsync runs two queries over SanadItems,
 * one for the opening side and one for the period, then groups them per postable account or per
 * Kol, Moein or Tafsili account. The paging commands change CurrentPage and reload, and both
 * export commands fetch the whole list again instead of using the page on screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.General;
using Lantavia.Core.Models.pdf;
using Lantavia.Core.Models.Reports;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.Excel;
using Lantavia.UI.Helper.Pdf;
using Lantavia.UI.Views.Reports.TrialBalance;

namespace Lantavia.UI.ViewModels.Reports.TrialBalance
{
    /// <summary>
    /// View model for the four-column trial balance; OnPropertyChanged and SetProperty come from
    /// NotifyDataErrorBase.
    /// </summary>
    public class ShowTrialBalance4ColumnsViewModel : NotifyDataErrorBase
    {
        /// <summary>
        /// Source of the SanadItems queries; only the four-argument constructor assigns it, so
        /// after the parameterless constructor it stays null.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Supplies CurrentCompanyId and CurrentFinancialYearId, which scope both report queries.
        /// </summary>
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;
        /// <summary>
        /// Inclusive Unix bounds of the report period, set by InitializeAsync; rows dated before
        /// FromDateUnix count toward the opening columns and rows between both bounds toward the
        /// current-period columns.
        /// </summary>
        public long FromDateUnix { get; set; }
        public long ToDateUnix { get; set; }
        /// <summary>
        /// Expected to be Kol, Moein, Tafsili or All; GetTrialBalance4ColAsync writes All back here
        /// when it finds any other value, null included.
        /// </summary>
        public string LevelFilter { get; set; }
        /// <summary>
        /// Holds only the rows of the current page, cleared and refilled on every load; the full
        /// list is not kept after LoadDataAsync returns.
        /// </summary>
        public ObservableCollection<TrialBalance4Col> TrialBalance4ColItems { get; set; }
        /// <summary>
        /// Rows per page; with 45 report rows and the default 20, TotalPages is ceil(45 / 20) = 3,
        /// and page 3 skips 40 rows and shows rows 41 to 45.
        /// </summary>
        public int PageSize { get; set; } = 20;
        /// <summary>
        /// One-based page index; InitializeAsync does not reset it, so a second initialize loads
        /// whatever page was current.
        /// </summary>
        private int _currentPage = 1;
        private int _totalPages;
        /// <summary>
        /// Leaves the services, the row collection and all four commands unassigned; only the other
        /// constructor prepares the instance for loading.
        /// </summary>
        public ShowTrialBalance4ColumnsViewModel()
        {
        }
        /// <summary>
        /// Stores the services, creates the row collection before any load clears it, and builds
        /// the commands, with CanGoNext and CanGoPrev as the enablement checks of the paging
        /// commands.
        /// </summary>
        public ShowTrialBalance4ColumnsViewModel(IUnitOfWork unitOfWork, IApplicationStateService appState, IFinancialYearService financialYearService, IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;

            // Created once here because LoadDataAsync clears and refills this same instance, so
            // bound views keep observing it.
            TrialBalance4ColItems = new ObservableCollection<TrialBalance4Col>();


            // دستورات صفحه‌بندی
            NextPageCommand = new RelayCommand(NextPage, CanGoNext);
            PrevPageCommand = new RelayCommand(PrevPage, CanGoPrev);

            // AsyncRelayCommand runs the export methods asynchronously; each export checks the
            // date itself before it runs its own fetch.
            ExportPdfCommand = new AsyncRelayCommand(GenerateTrialBalance4ColPdfAsync);
            ExportExcelCommand = new AsyncRelayCommand(GenerateTrialBalance4ColExcelAsync);
        }

        // دستورات صفحه‌بندی
        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }
        public ICommand ExportPdfCommand { get; }
        public ICommand ExportExcelCommand { get; }

        /// <summary>
        /// async void fits the synchronous action that RelayCommand takes; the page number is
        /// raised before the reload so LoadDataAsync slices the new page.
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
        /// Mirror of NextPage: the page is lowered first, then reloaded; CanGoPrev keeps it from
        /// dropping below 1.
        /// </summary>
        private async void PrevPage()
        {
            if (CanGoPrev())
            {
                CurrentPage--;
                await LoadDataAsync();
            }
        }

        // ویژگی‌های صفحه‌بندی
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                // The equality check keeps a change notification from firing when the page is set
                // to its current value.
                if (_currentPage != value)
                {
                    _currentPage = value;
                    OnPropertyChanged(nameof(CurrentPage));
                }
            }
        }
        /// <summary>
        /// Set by LoadDataAsync from the full row count; with no rows it becomes 0, which leaves
        /// both paging commands disabled while CurrentPage is 1.
        /// </summary>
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

        // منطق فعال/غیرفعال کردن دکمه‌ها
        private bool CanGoNext() => CurrentPage < TotalPages;
        /// <summary>
        /// With CurrentPage 1 and TotalPages 3, Next is enabled and Prev disabled; on page 3 the
        /// reverse holds, and on page 2 both are enabled.
        /// </summary>
        private bool CanGoPrev() => CurrentPage > 1;

        private decimal _openingBedehkar;
        private decimal _openingBestankar;
        private decimal _currentPeriodBedehkar;
        private decimal _currentPeriodBestankar;

        public decimal OpeningBedehkar
        {
            get => _openingBedehkar;
            set
            {
                _openingBedehkar = value;
                OnPropertyChanged(nameof(OpeningBedehkar));
            }
        }

        public decimal OpeningBestankar
        {
            get => _openingBestankar;
            set
            {
                _openingBestankar = value;
                OnPropertyChanged(nameof(OpeningBestankar));
            }
        }

        public decimal CurrentPeriodBedehkar
        {
            get => _currentPeriodBedehkar;
            set
            {
                _currentPeriodBedehkar = value;
                OnPropertyChanged(nameof(CurrentPeriodBedehkar));
            }
        }

        public decimal CurrentPeriodBestankar
        {
            get => _currentPeriodBestankar;
            set
            {
                _currentPeriodBestankar = value;
                OnPropertyChanged(nameof(CurrentPeriodBestankar));
            }
        }

        // متدی که پس از تغییر هر چیزی، فراخوانی می‌شود
        private void UpdatePaginationCommands()
        {
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
        private string _startDateShamsi;
        /// <summary>
        /// Display form of FromDateUnix, filled by InitializeAsync through DateConverter; the query
        /// never reads it.
        /// </summary>
        public string StartDateShamsi
        {
            get => _startDateShamsi;
            set => SetProperty(ref _startDateShamsi, value);
        }

        private string _endDateShamsi;
        public string EndDateShamsi
        {
            get => _endDateShamsi;
            set => SetProperty(ref _endDateShamsi, value);
        }
        private Hesab? _selectedHesab;
        public Hesab? SelectedHesab
        {
            get => _selectedHesab;
            set => SetProperty(ref _selectedHesab, value);
        }
        /// <summary>
        /// Backing fields of totals taken over every report row, not only the visible page;
        /// LoadDataAsync sets them after each fetch.
        /// </summary>
        private decimal _totalopeningBedehkar;
        private decimal _totalopeningBestankar;
        private decimal _totalcurrentPeriodBedehkar;
        private decimal _totalcurrentPeriodBestankar;
        public decimal TotalOpeningBedehkar
        {
            get => _totalopeningBedehkar;
            set
            {
                _totalopeningBedehkar = value;
                OnPropertyChanged(nameof(TotalOpeningBedehkar));
            }
        }

        public decimal TotalOpeningBestankar
        {
            get => _totalopeningBestankar;
            set
            {
                _totalopeningBestankar = value;
                OnPropertyChanged(nameof(TotalOpeningBestankar));
            }
        }

        public decimal TotalCurrentPeriodBedehkar
        {
            get => _totalcurrentPeriodBedehkar;
            set
            {
                _totalcurrentPeriodBedehkar = value;
                OnPropertyChanged(nameof(TotalCurrentPeriodBedehkar));
            }
        }

        public decimal TotalCurrentPeriodBestankar
        {
            get => _totalcurrentPeriodBestankar;
            set
            {
                _totalcurrentPeriodBestankar = value;
                OnPropertyChanged(nameof(TotalCurrentPeriodBestankar));
            }
        }
        private Core.Models.DataBase.FinancialYear? _currentFinancialYear;
        /// <summary>
        /// Passed as it stands into the PDF header info together with the company.
        /// </summary>
        public Core.Models.DataBase.FinancialYear? CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }
        private Core.Models.DataBase.MyCompany? _currentCompany;
        public Core.Models.DataBase.MyCompany? CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }

        /// <summary>
        /// When false, documents of type Closing are left out of both the opening and the
        /// current-period queries; a change takes effect on the next fetch.
        /// </summary>
        private bool _includeClosingSanad;
        public bool IncludeClosingSanad
        {
            get => _includeClosingSanad;
            set => SetProperty(ref _includeClosingSanad, value);
        }


        /// <summary>
        /// Entry point after construction; the arguments are stored in properties first because
        /// GetTrialBalance4ColAsync reads the range and filter from there, not from parameters.
        /// </summary>
        public async Task InitializeAsync(string levelFilter, long fromDateUnix, long toDateUnix)
        {
           LevelFilter = levelFilter;
           FromDateUnix = fromDateUnix;
           ToDateUnix = toDateUnix;
           StartDateShamsi = DateConverter.ConvertUnixToPersianDate(fromDateUnix); // تابع مبدل تاریخ
           EndDateShamsi = DateConverter.ConvertUnixToPersianDate(toDateUnix);

          await LoadDataAsync();
        }

        /// <summary>
        /// The collection is cleared before the fetch; because the fetch reports its own errors and
        /// returns an empty list, a failure still ends here with an empty page, TotalPages 0 and
        /// all four totals 0.
        /// </summary>
        private async Task LoadDataAsync()
        {
            TrialBalance4ColItems.Clear();

            var allItems = await GetTrialBalance4ColAsync();

            // محاسبه تعداد کل صفحات
            TotalPages = (int)Math.Ceiling((double)allItems.Count / PageSize);

            // انتخاب آیتم‌های صفحه فعلی
            var pagedItems = allItems.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();

            // افزودن آیتم‌ها به مجموعه
            foreach (var item in pagedItems)
            {
                TrialBalance4ColItems.Add(item);
            }

            // Runs after TotalPages and the page contents are final, so the buttons reflect the
            // new page count; the totals below do not affect paging.
            UpdatePaginationCommands();

            // Sums the full unpaged list; two rows with OpeningBedehkar 100 and 50 give 150 on
            // every page.
            TotalOpeningBedehkar = allItems.Sum(x => x.OpeningBedehkar);
            TotalOpeningBestankar = allItems.Sum(x => x.OpeningBestankar);
            TotalCurrentPeriodBedehkar = allItems.Sum(x => x.CurrentPeriodBedehkar);
            TotalCurrentPeriodBestankar = allItems.Sum(x => x.CurrentPeriodBestankar);
        }
        /// <summary>
        /// Builds the full, unpaged report; any exception, including the date-order check just
        /// below, is caught at the end, shown to the user and turned into an empty list.
        /// </summary>
        public async Task<List<TrialBalance4Col>> GetTrialBalance4ColAsync()
        {
            try
            {
                // Equal bounds pass this check and give a current period of a single instant.
                if (FromDateUnix > ToDateUnix)
                    throw new ArgumentException("تاریخ شروع نمی‌تواند بزرگ‌تر از تاریخ پایان باشد.");

                var validLevels = new[] { "Kol", "Moein", "Tafsili", "All" };
                if (!validLevels.Contains(LevelFilter))
                    LevelFilter = "All";

                // 1. جمع ابتدای دوره (OpeningRows)
                int companyId = _appState.CurrentCompanyId;
                // Both queries stay inside this company and financial year, so the opening columns
                // see nothing from other years except what Opening documents of this year carry.
                int financialYearId = _appState.CurrentFinancialYearId;

                // Opening rows are those dated before FromDateUnix plus every row of an Opening
                // document whatever its date; the second query takes non-Opening rows dated within
                // both bounds, so an Opening row is never counted twice. The three ThenInclude
                // steps load the account's parent chain into memory for
                // HesabHelper.GetAncestorByLevel, and AsNoTracking fits because nothing is saved.
                var openingRows = await _unitOfWork.SanadItems.Query()
                    .AsNoTracking()
                    .Include(r => r.Sanad)
                    .Include(r => r.Hesab)
                        .ThenInclude(h => h.ParentAccount)
                            .ThenInclude(p => p.ParentAccount)
                                .ThenInclude(pp => pp.ParentAccount)
                    .Where(r =>
                        r.Sanad.CompanyId == companyId &&
                        r.Sanad.FinancialYearId == financialYearId &&
                        (IncludeClosingSanad || r.Sanad.NoeSanad != NoeSanadEnum.Closing) &&
                        (r.Sanad.TarikhSanadUnix < FromDateUnix || r.Sanad.NoeSanad == NoeSanadEnum.Opening))
                    .ToListAsync();

                // 2. سطرهای دوره جاری (CurrentRows)
                var currentRows = await _unitOfWork.SanadItems.Query()
                    .AsNoTracking()
                    .Include(r => r.Sanad)
                    .Include(r => r.Hesab)
                        .ThenInclude(h => h.ParentAccount)
                            .ThenInclude(p => p.ParentAccount)
                                .ThenInclude(pp => pp.ParentAccount)
                    .Where(r =>
                        r.Sanad.CompanyId == companyId &&
                        r.Sanad.FinancialYearId == financialYearId &&
                        (IncludeClosingSanad || r.Sanad.NoeSanad != NoeSanadEnum.Closing) &&
                        r.Sanad.NoeSanad != NoeSanadEnum.Opening &&
                        (r.Sanad.TarikhSanadUnix >= FromDateUnix && r.Sanad.TarikhSanadUnix <= ToDateUnix))
                    .ToListAsync();

                // 3. بارگذاری والدین بر اساس سطح
                if (LevelFilter == "All")
                {
                    // In All mode only postable accounts (CanPost) are reported, one row per
                    // account, with Level taken from the account itself; this branch returns
                    // before the Process path below.
                    var enrichOpening = openingRows.Select(r => new
                    {
                        Row = r,
                        Hesab = r.Hesab,
                        CanPost = r.Hesab.CanPost
                    }).ToList();

                    var enrichCurrent = currentRows.Select(r => new
                    {
                        Row = r,
                        Hesab = r.Hesab,
                        CanPost = r.Hesab.CanPost
                    }).ToList();

                    var result = new List<TrialBalance4Col>();

                    // فیلتر فقط حساب‌های نهایی برای گروه‌بندی
                    var opening = enrichOpening.Where(x => x.CanPost);
                    var current = enrichCurrent.Where(x => x.CanPost);

                    // گروه‌بندی ابتدای دوره
                    var openingGroups = opening
                        .GroupBy(x => new { x.Hesab.Id, x.Hesab.Code, x.Hesab.Title })
                        .ToDictionary(
                            g => g.Key.Code,
                            g =>
                            {
                                decimal d = g.Sum(x => x.Row.MablaghBedehkar);
                                decimal c = g.Sum(x => x.Row.MablaghBestankar);
                                // Opening amounts are netted onto one side: Bedehkar 500 and
                                // Bestankar 200 give net 300, so OpeningBedehkar is 300 and
                                // OpeningBestankar 0; with the amounts reversed the result is 0
                                // and 300.
                                decimal net = d - c;
                                return new { g.Key.Title, OpeningBedehkar = Math.Max(0, net), OpeningBestankar = Math.Max(0, -net) };
                            });

                    // گروه‌بندی دوره جاری
                    var currentGroups = current
                        .GroupBy(x => new { x.Hesab.Id, x.Hesab.Code, x.Hesab.Title })
                        .Select(g => new TrialBalance4Col
                        {
                            Code = g.Key.Code,
                            Title = g.Key.Title,
                            CurrentPeriodBedehkar = g.Sum(x => x.Row.MablaghBedehkar),
                            CurrentPeriodBestankar = g.Sum(x => x.Row.MablaghBestankar),
                            Level = g.First().Row.Hesab.Level.ToDisplayName() // نام سطح برای اولمین سطر
                        })
                        .ToList();

                    // جایگزینی مقادیر OpeningBedehkar و OpeningBestankar در currentPeriodGroups
                    foreach (var group in currentGroups)
                    {
                        // Accounts that moved in the period take their netted opening values by
                        // code; accounts with no opening rows keep the opening values a new
                        // TrialBalance4Col starts with.
                        if (openingGroups.TryGetValue(group.Code, out var openingValues))
                        {
                            group.OpeningBedehkar = openingValues.OpeningBedehkar;
                            group.OpeningBestankar = openingValues.OpeningBestankar;
                        }
                    }

                    // Level lookup for accounts that have only opening rows, built from every
                    // opening row rather than only postable ones; the first row's account supplies
                    // the level, and codes not found get the fallback label.
                    var hesabLevels = openingRows
                        .GroupBy(r => r.Hesab.Code)
                        .ToDictionary(g => g.Key, g => g.First().Hesab.Level);

                    // حساب‌هایی که در دوره جاری نیستند اما موجودی افتتاحیه دارند
                    var onlyOpening = openingGroups
                        .Where(kvp => !currentGroups.Any(c => c.Code == kvp.Key))
                        .Select(kvp => new TrialBalance4Col
                        {
                            Code = kvp.Key,
                            Title = kvp.Value.Title,
                            OpeningBedehkar = kvp.Value.OpeningBedehkar,
                            OpeningBestankar = kvp.Value.OpeningBestankar,
                            CurrentPeriodBedehkar = 0,
                            CurrentPeriodBestankar = 0,
                            Level = hesabLevels.TryGetValue(kvp.Key, out var level)
                                     ? level.ToDisplayName()
                                     : "نامشخص"
                        });

                    // افزودن گروه‌های دوره جاری به لیست
                    result.AddRange(currentGroups);

                    // افزودن حساب‌هایی که فقط در افتتاحیه هستند
                    result.AddRange(onlyOpening);


                    // مرتب‌سازی نهایی بر اساس کد حساب
                    return result.OrderBy(r => r.Code).ToList();
                }

                // 4. ترکیب و گروه‌بندی بر اساس سطح (Kol / Moein / Tafsili)
                var enrichedOpening = openingRows.Select(r => new
                {
                    Row = r,
                    Kol = HesabHelper.GetAncestorByLevel(r.Hesab, HesabLevel.Kol),
                    Moein = HesabHelper.GetAncestorByLevel(r.Hesab, HesabLevel.Moein),
                    Tafsili = r.Hesab.Level == HesabLevel.Tafsili ? r.Hesab : null,
                    CanPost = r.Hesab.CanPost
                }).ToList();

                // Each row is tagged with its Kol and Moein accounts and, when its own account is
                // at Tafsili level, with that account; Process picks one of these tags through its
                // selector as the account to group under.
                var enrichedCurrent = currentRows.Select(r => new
                {
                    Row = r,
                    Kol = HesabHelper.GetAncestorByLevel(r.Hesab, HesabLevel.Kol),
                    Moein = HesabHelper.GetAncestorByLevel(r.Hesab, HesabLevel.Moein),
                    Tafsili = r.Hesab.Level == HesabLevel.Tafsili ? r.Hesab : null,
                    CanPost = r.Hesab.CanPost
                }).ToList();

                // Shared result list for Process; since All has already returned above, exactly
                // one Process call runs here, chosen by LevelFilter.
                var list = new List<TrialBalance4Col>();

                // تابع محلی برای اجرا روی هر سطح
                void Process(string levelName, Func<dynamic, Hesab?> selector)
                {
                    // گروه‌بندی ابتدای دوره
                    var openingGroups = enrichedOpening
                        .Where(x => selector(x) != null)
                        .GroupBy(x => new { selector(x).Id, selector(x).Code, selector(x).Title, x.CanPost })
                        .ToDictionary(
                            g => g.Key.Code,
                            g =>
                            {
                                decimal d = g.Sum(x => x.Row.MablaghBedehkar);
                                decimal c = g.Sum(x => x.Row.MablaghBestankar);
                                // Same netting as the All branch, applied per selected account:
                                // two postable child accounts with net 400 and -100 under one
                                // Moein give net 300, shown as OpeningBedehkar 300.
                                decimal net = d - c;
                                return new
                                {
                                    g.Key.Title,
                                    OpeningBedehkar = Math.Max(0, net),
                                    OpeningBestankar = Math.Max(0, -net),
                                    CanPost = g.Key.CanPost
                                };
                            });

                    // گروه‌بندی دوره جاری
                    var currentGroups = enrichedCurrent
                        .Where(x => selector(x) != null)
                        .GroupBy(x => new { selector(x).Id, selector(x).Code, selector(x).Title, x.CanPost })
                        .Select(g => new TrialBalance4Col
                        {
                            Code = g.Key.Code,
                            Title = g.Key.Title,
                            CurrentPeriodBedehkar = g.Sum(x => x.Row.MablaghBedehkar),
                            CurrentPeriodBestankar = g.Sum(x => x.Row.MablaghBestankar),
                            Level = levelName
                        })
                        .ToList();

                    // جایگزینی موجودی‌های ابتدای دوره در currentPeriodGroups
                    foreach (var current in currentGroups)
                    {
                        // Same code-based merge of opening values as the All branch, here keyed by
                        // the selected account's code.
                        if (openingGroups.TryGetValue(current.Code, out var openingValues))
                        {
                            current.OpeningBedehkar = openingValues.OpeningBedehkar;
                            current.OpeningBestankar = openingValues.OpeningBestankar;
                        }
                    }

                    // حساب‌هایی که در دوره جاری نیستند اما موجودی افتتاحیه دارند
                    var onlyOpening = openingGroups
                        .Where(kvp => !currentGroups.Any(c => c.Code == kvp.Key))
                        .Select(kvp => new TrialBalance4Col
                        {
                            Code = kvp.Key,
                            Title = kvp.Value.Title,
                            OpeningBedehkar = kvp.Value.OpeningBedehkar,
                            OpeningBestankar = kvp.Value.OpeningBestankar,
                            CurrentPeriodBedehkar = 0,
                            CurrentPeriodBestankar = 0,
                            Level = levelName
                        });

                    // حساب‌های والد که در دوره جاری گردش داشته‌اند
                    // (کل / معین که خودشان trade نکرده‌اند) باید محاسبه شوند
                    // به عنوان جمع حساب‌های فرزندشان
                    if (levelName == "کل" || levelName == "معین")
                    {
                        // همه کدهای حساب‌های والد که در دوره کار کرده‌اند
                        var parentCodesWithActivity = currentGroups.Select(x => x.Code)
                            .Concat(onlyOpening.Select(x => x.Code))
                            .Distinct()
                            .ToList();

                        // تمام rows موجود در دوره که parent آن‌ها را داریم
                        var allRowsWithParent = enrichedOpening
                            .Concat(enrichedCurrent)
                            .Where(r => selector(r) != null && !r.CanPost)
                            .ToList();

                        // گروه‌بندی بر اساس والد
                        var parentGroups = allRowsWithParent
                            .GroupBy(r => selector(r).Code)
                            .ToDictionary(g => g.Key, g => g.ToList());

                        foreach (var kvp in parentGroups)
                        {
                            if (!parentCodesWithActivity.Contains(kvp.Key))
                            {
                                decimal d = kvp.Value.Sum(x => x.Row.MablaghBedehkar);
                                decimal c = kvp.Value.Sum(x => x.Row.MablaghBestankar);
                                decimal net = d - c;

                                list.Add(new TrialBalance4Col
                                {
                                    Code = kvp.Key,
                                    Title = kvp.Value.First().Row.Hesab.Title,
                                    OpeningBedehkar = Math.Max(0, net),
                                    OpeningBestankar = Math.Max(0, -net),
                                    CurrentPeriodBedehkar = 0,
                                    CurrentPeriodBestankar = 0,
                                    Level = levelName
                                });
                            }
                        }
                    }

                    // Period groups and opening-only groups are appended; no code appears in both,
                    // since onlyOpening skips every code already in currentGroups.
                    list.AddRange(currentGroups);
                    list.AddRange(onlyOpening);
                }

                // اجرا برای هر سطح
                if (LevelFilter == "Kol" || LevelFilter == "All") Process("کل", x => x.Kol);
                // The Persian label passed in becomes the Level text of every row this call
                // produces.
                if (LevelFilter == "Moein" || LevelFilter == "All") Process("معین", x => x.Moein);
                if (LevelFilter == "Tafsili" || LevelFilter == "All") Process("تفصیلی", x => x.Tafsili);

                // مرتب‌سازی نهایی
                return list.OrderBy(r => r.Code).ToList();
            }
            catch (Exception ex)
            {
                // The error is shown both through CustomMessageBox and a WPF MessageBox; returning
                // an empty list lets LoadDataAsync and the exports carry on as if no data were
                // found.
                _ = CustomMessageBox.ShowDialog($"خطا در دریافت تراز: {ex.Message}");
                MessageBox.Show("خطایی در دریافت تراز رخ داد.", "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
                return new List<TrialBalance4Col>();
            }
        }
        private async Task GenerateTrialBalance4ColPdfAsync()
        {

            // The date check runs before any query, so an invalid date ends the export without
            // touching the database.
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Pdf");
                return;
            }

            var allItems = await GetTrialBalance4ColAsync();
            // A fetch error also returns an empty list, so after its error messages the user sees
            // this no-data warning as well.
            if (allItems == null || !allItems.Any())
            {
                MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.", "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                var headerInfo = new PdfReportHeaderInfo
                {
                    Title = "تراز آزمایشی چهار ستونی",
                    Company = CurrentCompany,
                    FinancialYear = CurrentFinancialYear,
                    FromDate = this.FromDateUnix,
                    ToDate = this.ToDateUnix,
                    LevelFilter = this.LevelFilter
                };
            }
            catch (Exception ex)
            {
                MessageBox.Show($"خطا در تولید PDF تراز آزمایشی چهار ستونی\n{ex}", "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Same sequence as the PDF export: date check, full fetch, empty check; the whole unpaged
        /// list, not the visible page, is handed to ExcelService.
        /// </summary>
        private async Task GenerateTrialBalance4ColExcelAsync()
        {
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Excel");
                return;
            }

            var allItems = await GetTrialBalance4ColAsync();
            if (allItems == null || !allItems.Any())
            {
                MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.", "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Only workbook creation is guarded here; a failure in it is shown through
                // CustomMessageBox with the full exception text.
                await ExcelService.CreateTrialBalance4ColExcelAsync(allItems);
            }
            catch (Exception ex)
            {
                _ = CustomMessageBox.ShowDialog($"خطا در تولید PDF تراز آزمایشی\n{ex}", "خطا", "E");
            }
        }
    }
}
