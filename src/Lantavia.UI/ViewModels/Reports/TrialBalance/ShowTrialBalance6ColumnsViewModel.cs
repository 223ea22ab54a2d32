/*
 * Builds a paged trial balance for a date range and an account level. It sums the journal line
 * items (SanadItems) of the current company and financial year into one row per account, with
 * opening, period and closing columns. InitializeAsync stores the range and level, then
 * LoadDataAsync calls GetTrialBalance6ColAsync. That method runs two queries: one for rows that
 * form the opening balance and one for rows that fall inside the range. LoadDataAsync puts only
 * one page of the result into the bound collection, but it sums the totals over every row. The PDF
 * and Excel commands call GetTrialBalance6ColAsync again and pass the full, unpaged list to the
 * export helpers.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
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
using Lantavia.UI.Helper.PdfNew;

namespace Lantavia.UI.ViewModels.Reports.TrialBalance
{
    /// <summary>
    /// View model for the trial balance screen. CallFromWhich also lets it produce the two- and
    /// four-column PDF layouts from the same rows.
    /// </summary>
    public class ShowTrialBalance6ColumnsViewModel : NotifyDataErrorBase
    {
        /// <summary>
        /// Gives query access to SanadItems. Both queries use Query(false) and AsNoTracking, so the
        /// loaded entities are not tracked by the context.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        /// <summary>
        /// Supplies CurrentCompanyId and CurrentFinancialYearId, which limit both queries in
        /// GetTrialBalance6ColAsync.
        /// </summary>
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;

        private readonly IMyCompanyService _companyService;

        /// <summary>
        /// Creates no collection and no commands. Only the four-argument constructor sets up
        /// TrialBalance6ColItems and the four commands.
        /// </summary>
        public ShowTrialBalance6ColumnsViewModel() { }

        /// <summary>
        /// Unix timestamps compared directly with Sanad.TarikhSanadUnix. FromDateUnix is exclusive
        /// for the opening window and inclusive for the period window; ToDateUnix is inclusive.
        /// </summary>
        public long FromDateUnix { get; set; }
        public long ToDateUnix { get; set; }
        /// <summary>
        /// Expected to be Kol, Moein, Tafsili or All. GetTrialBalance6ColAsync overwrites any other
        /// value, null included, with All before it queries.
        /// </summary>
        public string LevelFilter { get; set; }
        /// <summary>
        /// Chooses the PDF layout only: "2Col" and "4Col" pick those reports, and any other value,
        /// null included, gives the six-column PDF. The Excel export does not read it.
        /// </summary>
        public string CallFromWhich { get; set; }

        /// <summary>
        /// Holds just the rows of the current page. LoadDataAsync clears and refills it on every
        /// load, while the totals come from the full list.
        /// </summary>
        public ObservableCollection<TrialBalance6Col> TrialBalance6ColItems { get; set; }

        /// <summary>
        /// Rows per page. TotalPages is a ceiling division by this value, so 45 rows at 20 per page
        /// give 3 pages, the last holding 5 rows.
        /// </summary>
        public int PageSize { get; set; } = 20;
        /// <summary>
        /// One-based page index. LoadDataAsync skips (CurrentPage - 1) * PageSize rows, so it must
        /// be at least 1.
        /// </summary>
        private int _currentPage = 1;

        public ShowTrialBalance6ColumnsViewModel(
            IUnitOfWork unitOfWork,
            IApplicationStateService appState,
            IFinancialYearService financialYearService,
            IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;

            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;

            TrialBalance6ColItems = new ObservableCollection<TrialBalance6Col>();

            // CanGoNext and CanGoPrev are read again only when UpdatePaginationCommands raises
            // CanExecuteChanged, which LoadDataAsync does after each load.
            NextPageCommand = new RelayCommand(
                NextPage,
                CanGoNext);

            PrevPageCommand = new RelayCommand(
                PrevPage,
                CanGoPrev);

            // Both exports fetch the data again instead of reusing the page collection, so they
            // cover every row and not just the visible page.
            ExportPdfCommand = new AsyncRelayCommand(GenerateTrialBalance6ColPdfAsync);
            ExportExcelCommand = new AsyncRelayCommand(GenerateTrialBalance6ColExcelAsync);
        }

        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }
        public ICommand ExportPdfCommand { get; }
        public ICommand ExportExcelCommand { get; }

        /// <summary>
        /// Declared async void because RelayCommand takes a plain action. It checks CanGoNext again
        /// so a stale button state cannot move the page past TotalPages.
        /// </summary>
        private async void NextPage()
        {
            if (CanGoNext())
            {
                // The page number is raised before loading because LoadDataAsync slices the
                // fetched list by CurrentPage. Every page change re-runs both database queries.
                CurrentPage++;
                await LoadDataAsync();
            }
        }

        private async void PrevPage()
        {
            if (CanGoPrev())
            {
                // Lowered before loading for the same reason as in NextPage. CanGoPrev keeps the
                // index from going below 1.
                CurrentPage--;
                await LoadDataAsync();
            }
        }

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same page number
                // again does not notify the view.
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
        /// When a load returns nothing, TotalPages is 0 and CurrentPage is at least 1, so both
        /// paging commands are disabled.
        /// </summary>
        private bool CanGoNext() => CurrentPage < TotalPages;
        private bool CanGoPrev() => CurrentPage > 1;

        /// <summary>
        /// This setter and the three that follow raise PropertyChanged on every assignment, even
        /// when the value has not changed, unlike CurrentPage and TotalPages.
        /// </summary>
        private decimal _openingBedehkar;

        public decimal OpeningBedehkar
        {
            get => _openingBedehkar;
            set
            {
                _openingBedehkar = value;
                OnPropertyChanged(nameof(OpeningBedehkar));
            }
        }

        private decimal _openingBestankar;
        public decimal OpeningBestankar
        {
            get => _openingBestankar;
            set
            {
                _openingBestankar = value;
                OnPropertyChanged(nameof(OpeningBestankar));
            }
        }

        private decimal _currentPeriodBedehkar;

        public decimal CurrentPeriodBedehkar
        {
            get => _currentPeriodBedehkar;
            set
            {
                _currentPeriodBedehkar = value;
                OnPropertyChanged(nameof(CurrentPeriodBedehkar));
            }
        }

        private decimal _currentPeriodBestankar;

        public decimal CurrentPeriodBestankar
        {
            get => _currentPeriodBestankar;
            set
            {
                _currentPeriodBestankar = value;
                OnPropertyChanged(nameof(CurrentPeriodBestankar));
            }
        }

        /// <summary>
        /// Runs after TotalPages and the page items are set, so the buttons reflect the new state.
        /// Only commands that are RelayCommand instances are refreshed; the cast yields null for
        /// any other type.
        /// </summary>
        private void UpdatePaginationCommands()
        {
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Hold date text produced from the Unix bounds by DateConverter.ConvertUnixToPersianDate
        /// in InitializeAsync.
        /// </summary>
        private string _startDateShamsi;
        private string _endDateShamsi;
        private Hesab _selectedHesab;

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

        /// <summary>
        /// Grand totals summed in LoadDataAsync over every fetched row, not only the rows on the
        /// current page.
        /// </summary>
        private decimal _totalopeningBedehkar;
        public decimal TotalOpeningBedehkar
        {
            get => _totalopeningBedehkar;
            set
            {
                _totalopeningBedehkar = value;
                OnPropertyChanged(nameof(TotalOpeningBedehkar));
            }
        }

        private decimal _totalopeningBestankar;
        public decimal TotalOpeningBestankar
        {
            get => _totalopeningBestankar;
            set
            {
                _totalopeningBestankar = value;
                OnPropertyChanged(nameof(TotalOpeningBestankar));
            }
        }

        private decimal _totalcurrentPeriodBedehkar;
        public decimal TotalCurrentPeriodBedehkar
        {
            get => _totalcurrentPeriodBedehkar;
            set
            {
                _totalcurrentPeriodBedehkar = value;
                OnPropertyChanged(nameof(TotalCurrentPeriodBedehkar));
            }
        }

        private decimal _totalcurrentPeriodBestankar;
        public decimal TotalCurrentPeriodBestankar
        {
            get => _totalcurrentPeriodBestankar;
            set
            {
                _totalcurrentPeriodBestankar = value;
                OnPropertyChanged(nameof(TotalCurrentPeriodBestankar));
            }
        }

        /// <summary>
        /// Closing totals summed from each row's ClosingBedehkar and ClosingBestankar values as
        /// TrialBalance6Col supplies them.
        /// </summary>
        private decimal  _totalClosingBedehkar; 
        public decimal TotalClosingBedehkar
        {
            get => _totalClosingBedehkar;
            set => SetProperty(ref _totalClosingBedehkar, value);
        }

        private decimal _totalClosingBestankar;
        public decimal TotalClosingBestankar
        {
            get => _totalClosingBestankar;
            set => SetProperty(ref _totalClosingBestankar, value);
        }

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
        /// When false, both queries drop every item whose document has NoeSanad Closing. When true,
        /// such items count in the opening or the period window according to their date.
        /// </summary>
        private bool _includeClosingSanad;

        public bool IncludeClosingSanad
        {
            get => _includeClosingSanad;
            set => SetProperty(ref _includeClosingSanad, value);
        }

        /// <summary>
        /// Entry point for the screen. It records the range and level, fills the display dates,
        /// then loads the page at whatever CurrentPage currently holds.
        /// </summary>
        public async Task InitializeAsync(string levelFilter, long fromDateUnix, long toDateUnix)
        {
            LevelFilter = levelFilter;
            FromDateUnix = fromDateUnix;
            ToDateUnix = toDateUnix;
            StartDateShamsi = DateConverter.ConvertUnixToPersianDate(fromDateUnix);
            EndDateShamsi = DateConverter.ConvertUnixToPersianDate(toDateUnix);
            await LoadDataAsync();
        }

        /// <summary>
        /// If GetTrialBalance6ColAsync fails, it returns an empty list, so the grid is emptied,
        /// TotalPages becomes 0 and every total becomes 0.
        /// </summary>
        private async Task LoadDataAsync()
        {
            TrialBalance6ColItems.Clear();

            var allItems = await GetTrialBalance6ColAsync();

            // Example: 41 rows at PageSize 20 give Math.Ceiling(2.05) = 3 pages. The cast to
            // double keeps the division from truncating to 2.
            TotalPages = (int)Math.Ceiling(allItems.Count / (double)PageSize);

            // On page 3 of that example, Skip(40) leaves one row and Take(20) returns it. On a
            // page past the end, the result is an empty list.
            var pagedItems = allItems.Skip((CurrentPage - 1) * PageSize)
                                     .Take(PageSize)
                                     .ToList();

            foreach (var item in pagedItems)
                TrialBalance6ColItems.Add(item);

            UpdatePaginationCommands();
            TotalOpeningBedehkar = allItems.Sum(r => r.OpeningBedehkar);
            TotalOpeningBestankar = allItems.Sum(r => r.OpeningBestankar);
            TotalCurrentPeriodBedehkar = allItems.Sum(x => x.CurrentPeriodBedehkar);
            TotalCurrentPeriodBestankar = allItems.Sum(x => x.CurrentPeriodBestankar);
            TotalClosingBedehkar = allItems.Sum(r => r.ClosingBedehkar);
            TotalClosingBestankar = allItems.Sum(r => r.ClosingBestankar);
        }

        /// <summary>
        /// Returns every row sorted by Code. Any exception, including the date-order check below,
        /// is caught, shown to the user and turned into an empty list.
        /// </summary>
        public async Task<List<TrialBalance6Col>> GetTrialBalance6ColAsync()
        {
            try
            {

                // Thrown inside the try block, so a reversed range ends in the error dialogs and
                // an empty result, not in an exception for the caller.
                if (FromDateUnix > ToDateUnix)
                    throw new ArgumentException("تاریخ شروع نمی‌تواند بزرگ‌تر از تاریخ پایان باشد.");

                var validLevels = new[] { "Kol", "Moein", "Tafsili", "All" };
                if (!validLevels.Contains(LevelFilter)) LevelFilter = "All";

                // Both queries filter on these two ids, so accounts from other companies or
                // financial years never enter the balance.
                int companyId = _appState.CurrentCompanyId;
                int financialYearId = _appState.CurrentFinancialYearId;

                // Opening window: items dated before FromDateUnix, plus every item of an
                // Opening-type document whatever its date. The three nested ThenInclude calls load
                // the parent-account chain so ancestors can be resolved in memory later.
                var openingRows = await _unitOfWork.SanadItems
                            .Query(false)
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
                                  (r.Sanad.TarikhSanadUnix < FromDateUnix ||
                                   r.Sanad.NoeSanad == NoeSanadEnum.Opening))
                            .ToListAsync();

                // Period window: items dated from FromDateUnix to ToDateUnix inclusive, excluding
                // Opening-type documents. Together with the opening query, this puts each item
                // into at most one of the two lists.
                var currentRows = await _unitOfWork.SanadItems
                   .Query(false)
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
                         r.Sanad.TarikhSanadUnix >= FromDateUnix &&
                         r.Sanad.TarikhSanadUnix <= ToDateUnix)
                   .ToListAsync();


                // For All, only accounts with CanPost are listed, each one labelled with its own
                // level, and the method returns from this branch.
                if (LevelFilter == "All")
                {
                    var enrichOpening = openingRows
                       .Select(r => new
                       {
                           Row = r,
                           r.Hesab,
                           r.Hesab.CanPost
                       }).ToList();

                    var enrichCurrent = currentRows
                        .Select(r => new
                        {
                            Row = r,
                            r.Hesab,
                            r.Hesab.CanPost
                        }).ToList();

                    var list = new List<TrialBalance6Col>();

                    var opening = enrichOpening.Where(x => x.CanPost);
                    var current = enrichCurrent.Where(x => x.CanPost);

                    // Postable opening items are grouped per account and keyed by Code. This lets
                    // the current-period rows below find their opening balance with a dictionary
                    // lookup.
                    var openingGroups = opening
                          .GroupBy(x => new
                          {
                              x.Hesab.Id,
                              x.Hesab.Code,
                              x.Hesab.Title
                          })
                          .ToDictionary(
                              g => g.Key.Code,
                              g =>
                              {
                                  var debit = g.Sum(x => x.Row.MablaghBedehkar);
                                  var credit = g.Sum(x => x.Row.MablaghBestankar);

                                  // The net is split so that only one opening column is non-zero.
                                  // For example, 500 on the Bedehkar side and 800 on the Bestankar
                                  // side give a net of -300, so OpeningBedehkar is 0 and
                                  // OpeningBestankar is 300.
                                  var net = debit - credit;

                                  return new
                                  {
                                      g.Key.Title,
                                      OpeningBedehkar = Math.Max(0, net),
                                      OpeningBestankar = Math.Max(0, -net)
                                  };
                              });



                    // Period movements are kept gross: both sides are summed separately and not
                    // netted. Level comes from the display name of the first item's account level.
                    var currentGroups = current
                        .GroupBy(x => new
                        {
                            x.Hesab.Id,
                            x.Hesab.Code,
                            x.Hesab.Title
                        })
                        .Select(g => new TrialBalance6Col
                        {
                            Code = g.Key.Code,
                            Title = g.Key.Title,

                            CurrentPeriodBedehkar = g.Sum(x => x.Row.MablaghBedehkar),
                            CurrentPeriodBestankar = g.Sum(x => x.Row.MablaghBestankar),
                            Level = g.First().Row.Hesab.Level.ToDisplayName()
                        })
                        .ToList();

                    // Copies the opening balance onto each account that also moved in the period.
                    // Accounts with no opening entry keep the default values of TrialBalance6Col
                    // for those two fields.
                    foreach (var row in currentGroups)
                    {

                        if (openingGroups.TryGetValue(row.Code, out var o))
                        {
                            row.OpeningBedehkar = o.OpeningBedehkar;
                            row.OpeningBestankar = o.OpeningBestankar;
                        }
                    }

                    // Levels come from the opening items because the opening-only rows below have
                    // no current group to take a Level from. A missing code gets a fixed fallback
                    // label.
                    var hesabLevels = openingRows
                    .GroupBy(r => r.Hesab.Code)
                    .ToDictionary(
                        g => g.Key,
                        g => g.First().Hesab.Level
                    );

                    // Accounts with an opening balance but no period movement become rows with
                    // zero period columns, so they still appear in the report.
                    var onlyOpening = openingGroups
                    .Where(kvp => !currentGroups.Any(c => c.Code == kvp.Key))
                    .Select(kvp => new TrialBalance6Col
                    {
                        Code = kvp.Key,
                        Title = kvp.Value.Title,
                        OpeningBedehkar = kvp.Value.OpeningBedehkar,
                        OpeningBestankar = kvp.Value.OpeningBestankar,
                        CurrentPeriodBedehkar = 0,
                        CurrentPeriodBestankar = 0,
                        Level = hesabLevels.ContainsKey(kvp.Key)
                            ? hesabLevels[kvp.Key].ToDisplayName()
                            : "نامشخص"
                    });

                    // Accounts with period movement are added first and opening-only accounts
                    // after them, and the final OrderBy(Code) merges the two sets into one code
                    // order.
                    list.AddRange(currentGroups);
                    list.AddRange(onlyOpening);

                    return list
                        .OrderBy(r => r.Code)
                        .ToList();
                }

                // For a single level, each item is tagged with its Kol and Moein ancestors from
                // HesabHelper. Its own account is used as Tafsili only when the account is at that
                // level, otherwise that slot is null.
                var enrichOpening2 = openingRows
                      .Select(r => new
                      {
                          Row = r,
                          Kol = HesabHelper.GetAncestorByLevel(r.Hesab, Core.Enums.HesabLevel.Kol),
                          Moein = HesabHelper.GetAncestorByLevel(r.Hesab, Core.Enums.HesabLevel.Moein),
                          Tafsili = r.Hesab.Level == Core.Enums.HesabLevel.Tafsili ? r.Hesab : null,
                          r.Hesab.CanPost
                      }).ToList();

                var enrichCurrent2 = currentRows
                    .Select(r => new
                    {
                        Row = r,
                        Kol = HesabHelper.GetAncestorByLevel(r.Hesab, Core.Enums.HesabLevel.Kol),
                        Moein = HesabHelper.GetAncestorByLevel(r.Hesab, Core.Enums.HesabLevel.Moein),
                        Tafsili = r.Hesab.Level == Core.Enums.HesabLevel.Tafsili ? r.Hesab : null,
                        r.Hesab.CanPost
                    }).ToList();

                var list2 = new List<TrialBalance6Col>();
                // Local helper that rolls items up to the account chosen by selector and appends
                // the resulting rows to list2. The selector takes dynamic because the tagged items
                // are anonymous types, so x.Kol and the others are resolved at run time.
                void BuildHesab(string levelName,
                    Func<dynamic, Hesab> selector)
                {

                    // Items whose selector returns null have no account at this level and are
                    // skipped. Opening sums are keyed by the selected ancestor's Code for the
                    // merge below.
                    var opening = enrichOpening2
                        .Where(x => selector(x) != null)
                        .GroupBy(x => new
                        {
                            selector(x).Id,
                            selector(x).Code,
                            selector(x).Title,
                            x.CanPost
                        })
                        .ToDictionary(
                            g => g.Key.Code,
                            g =>
                            {
                                // The ancestor's opening net is split into one-sided columns, the
                                // same way as in the All branch.
                                var debit = g.Sum(x => x.Row.MablaghBedehkar);
                                var credit = g.Sum(x => x.Row.MablaghBestankar);

                                var net = debit - credit;

                                return new
                                {
                                    g.Key.Title,
                                    OpeningBedehkar = Math.Max(0, net),
                                    OpeningBestankar = Math.Max(0, -net),
                                    g.Key.CanPost
                                };
                            });

                    // Period movements are summed gross per selected account, and every row is
                    // labelled with the levelName passed in.
                    var currentGroups = enrichCurrent2
                        .Where(x => selector(x) != null)
                        .GroupBy(x => new
                        {
                            selector(x).Id,
                            selector(x).Code,
                            selector(x).Title,
                            x.CanPost
                        })
                        .Select(g => new TrialBalance6Col
                        {
                            Code = g.Key.Code,
                            Title = g.Key.Title,
                            CurrentPeriodBedehkar = g.Sum(x => x.Row.MablaghBedehkar),
                            CurrentPeriodBestankar = g.Sum(x => x.Row.MablaghBestankar),
                            Level = levelName
                        })
                        .ToList();

                    // Copies opening balances onto matching period rows by Code, as the All branch
                    // does.
                    foreach (var row in currentGroups)
                    {
                        if (opening.TryGetValue(row.Code,
                            out var o))
                        {
                            row.OpeningBedehkar =
                                o.OpeningBedehkar;

                            row.OpeningBestankar =
                                o.OpeningBestankar;
                        }
                    }

                    // This query is deferred, so it runs again each time it is enumerated: once
                    // for existingCodes and again in AddRange.
                    var onlyOpening =
                        opening
                        .Where(kvp =>
                            !currentGroups.Any(c =>
                                c.Code == kvp.Key))
                        .Select(kvp =>
                            new TrialBalance6Col
                            {
                                Code = kvp.Key,
                                Title = kvp.Value.Title,
                                OpeningBedehkar =
                                    kvp.Value.OpeningBedehkar,
                                OpeningBestankar =
                                    kvp.Value.OpeningBestankar,
                                CurrentPeriodBedehkar = 0,
                                CurrentPeriodBestankar = 0,
                                Level = levelName
                            });

                    // Only for the Kol and Moein labels: items of non-postable accounts from both
                    // lists are grouped by ancestor code. Any code not already present is added
                    // with the net of those items as its opening balance and zero period columns.
                    if (levelName == "کل" || levelName == "معین")
                    {
                        var existingCodes =
                            currentGroups
                            .Select(x => x.Code)
                            .Concat(onlyOpening.Select(x => x.Code))
                            .Distinct()
                            .ToList();

                        var missingOpeningRows = enrichOpening2
                            .Concat(enrichCurrent2)
                            .Where(x =>
                                selector(x) != null &&
                                !x.CanPost
                            )
                            .GroupBy(x => selector(x).Code)
                            .ToDictionary(
                                g => g.Key,
                                g => g.ToList()
                            );

                        foreach (var kvp in missingOpeningRows)
                        {
                            if (!existingCodes.Contains(kvp.Key))
                            {
                                var debit = kvp.Value
                                    .Sum(x => x.Row.MablaghBedehkar);

                                var credit = kvp.Value
                                    .Sum(x => x.Row.MablaghBestankar);

                                var net = debit - credit;

                                // These rows go into list2 directly, ahead of the period and
                                // opening-only rows appended below; the final sort sets their
                                // place.
                                list2.Add(
                                    new TrialBalance6Col
                                    {
                                        Code = kvp.Key,
                                        Title =
                                            kvp.Value.First()
                                                .Row.Hesab.Title,

                                        OpeningBedehkar =
                                            Math.Max(0, net),

                                        OpeningBestankar =
                                            Math.Max(0, -net),

                                        CurrentPeriodBedehkar = 0,
                                        CurrentPeriodBestankar = 0,

                                        Level = levelName
                                    });
                            }
                        }
                    }

                    list2.AddRange(currentGroups);
                    list2.AddRange(onlyOpening);

                }

                // These conditions run exactly one BuildHesab call for a single-level filter. The
                // All case has already returned from the branch above.
                if (LevelFilter == "Kol" || LevelFilter == "All")
                    BuildHesab("کل",
                        x => x.Kol);

                if (LevelFilter == "Moein" || LevelFilter == "All")
                    BuildHesab("معین",
                        x => x.Moein);

                if (LevelFilter == "Tafsili" || LevelFilter == "All")
                    BuildHesab("تفصیلی",
                        x => x.Tafsili);

                // The rows are sorted by Code across whatever levels were built, so the grid and
                // the exports show them in code order.
                return list2
                    .OrderBy(r => r.Code)
                    .ToList();
            }
            catch (Exception ex)
            {
                // Two dialogs are shown in turn: a custom one carrying the exception message, then
                // a standard error box. The empty list lets callers treat the failure as having no
                // data.
                CustomMessageBox.ShowDialog($"خطا در دریافت تراز: {ex.Message}", "");
                MessageBox.Show(
               "خطایی در دریافت تراز رخ داد.",
               "خطا",
               MessageBoxButton.OK,
               MessageBoxImage.Error
               );
                return new List<TrialBalance6Col>();
            }
        }


        /// <summary>
        /// Checks the dates with DateValidationManager before fetching. It then fetches the full,
        /// unpaged list again and picks the PDF layout from CallFromWhich.
        /// </summary>
        private async Task GenerateTrialBalance6ColPdfAsync()
        {
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Pdf");
                return;
            }


            var allItems = await GetTrialBalance6ColAsync();
            // Because fetch errors come back as an empty list, a failed query ends here with this
            // warning after the error dialogs.
            if (allItems == null || !allItems.Any())
            {
                MessageBox.Show(
                    "هیچ داده‌ای برای خروجی گرفتن وجود ندارد.",
                    "هشدار",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            try
            {
                // The header starts with the six-column title, and the branches below overwrite it
                // for the other layouts. CurrentCompany and CurrentFinancialYear are passed as
                // they currently stand.
                var headerInfo = new PdfReportHeaderInfo
                {
                    Title = "تراز آزمایشی شش ستونی",

                    Company = CurrentCompany,
                    FinancialYear = CurrentFinancialYear,
                    FromDate = FromDateUnix,
                    ToDate = ToDateUnix,
                    LevelFilter = LevelFilter
                };

                // The same six-column rows feed the two- and four-column layouts; only the title
                // and the PdfServices method change.
                if (CallFromWhich == "2Col")
                {
                    headerInfo.Title = "تراز آزمایشی دو ستونی";
                    PdfServices.CreateTrialBalance2ColPdf(
                        allItems,
                        headerInfo);
                }
                else if (CallFromWhich == "4Col")
                {
                    headerInfo.Title = "تراز آزمایشی چهار ستونی";
                    PdfServices.CreateTrialBalance4ColPdf(
                        allItems,
                        headerInfo);
                }
                else
                {
                    PdfServices.CreateTrialBalance6ColPdf(
                             allItems,
                             headerInfo);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"خطا در تولید PDF تراز آزمایشی شش ستونی\n{ex}",
                    "خطا",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Uses the same date check and fetch as the PDF export, but always writes the six-column
        /// Excel layout, whatever CallFromWhich holds.
        /// </summary>
        private async Task GenerateTrialBalance6ColExcelAsync()
        {
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Excel");
                return;
            }

            var allItems = await GetTrialBalance6ColAsync();
            if (allItems == null || !allItems.Any())
            {
                MessageBox.Show(
                    "هیچ داده‌ای برای خروجی گرفتن وجود ندارد.",
                    "هشدار",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            try
            {
                await ExcelService.CreateTrialBalance6ColExcelAsync
               (allItems);
            }
            catch (Exception ex)
            {
                // Errors from the Excel helper are caught here and shown with the full exception
                // text in a custom error dialog.
                CustomMessageBox.ShowDialog($"خطا در تولید PDF تراز آزمایشی\n{ex}", "خطا", "E");
            }
        }
    }
}
