/*
 * Loads accounting line items (SanadItems with their Hesab and Sanad) for the current company and
 * financial year within a date range. It maps them to RizAsnadMali rows and pages them in memory
 * into Items. InitializeAsync must run first: it loads the current company and year from the app
 * state, seeds the date range from the year's bounds, subscribes to app state changes and then
 * loads. Search checks both dates against the current year before reloading from page one, and the
 * paging commands move CurrentPage and reload. Each load recomputes whole-range and current-page
 * totals and raises their change notifications by hand.
 */
using System;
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
using Lantavia.Core.Models.Reports;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.Reports
{
    public class RizAsnadMaliViewModel : NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;
        /// <summary>
        /// Inclusive bounds compared against Sanad.TarikhSanadUnix in the queries; SetDateTime
        /// fills them from the financial year's start and end.
        /// </summary>
        private long fromDateUnixMs;
        public long toDateUnixMs;
        private FinancialYear _currentFinancialYear;
        private MyCompany _currentCompany;
        /// <summary>
        /// Plain auto-property, so the view only learns of a new value through the explicit
        /// OnPropertyChanged calls at the end of a load; CurrentPage works the same way.
        /// </summary>
        public int TotalPages { get; set; }
        /// <summary>
        /// Cleared and refilled on each load, never replaced, so bindings keep pointing at the same
        /// collection.
        /// </summary>
        public ObservableCollection<RizAsnadMali> Items { get; set; } = new();
        /// <summary>
        /// Rows per page; paging is done in memory after the whole range has been fetched.
        /// </summary>
        public int PageSize { get; set; } = 20;
        public int CurrentPage { get; set; } = 1;
        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }
        public ICommand SearchCommand { get; }
        /// <summary>
        /// TotalBedehkar and TotalBestankar sum only the rows on the current page, while the
        /// TotalAll pair sums the whole filtered range.
        /// </summary>
        public decimal TotalBedehkar { get; set; }
        public decimal TotalBestankar { get; set; }
        public decimal TotalAllBedehkar { get; set; }
        public decimal TotalAllBestankar { get; set; }
        /// <summary>
        /// Leaves every service null and the commands unset; both load methods then return at once
        /// because _unitOfWork is null.
        /// </summary>
        public RizAsnadMaliViewModel()
        {
        }
        public RizAsnadMaliViewModel(
            IUnitOfWork unitOfWork,
            IApplicationStateService appState, IFinancialYearService financialYearService,
            IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;
            // The can-execute checks are re-queried only when UpdatePaginationCommands raises
            // CanExecuteChanged after a load.
            NextPageCommand = new RelayCommand(NextPage, CanGoNext);
            PrevPageCommand = new RelayCommand(PrevPage, CanGoPrev);
            SearchCommand = new RelayCommand(async () => await Search());
        }

        /// <summary>
        /// The guard is checked again because the command can run without the can-execute check.
        /// The page changes before the load, so LoadDataAsync skips to it: going to page 2 with
        /// PageSize 20 skips 20 rows.
        /// </summary>
        private async void NextPage()
        {
            if (CanGoNext())
            {
                CurrentPage++;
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

        public long FromDateUnixMs
        {
            get => fromDateUnixMs;
            set
            {
                fromDateUnixMs = value;
                OnPropertyChanged(nameof(FromDateUnixMs));
            }
        }

        public long ToDateUnixMs
        {
            get => toDateUnixMs;
            set
            {
                toDateUnixMs = value;
                OnPropertyChanged(nameof(ToDateUnixMs));
            }
        }
        /// <summary>
        /// With TotalPages 3, page 3 gives false and page 2 gives true.
        /// </summary>
        private bool CanGoNext() => CurrentPage < TotalPages;
        private bool CanGoPrev() => CurrentPage > 1;
        /// <summary>
        /// The as-casts with ?. do nothing when the commands are null, as after the parameterless
        /// constructor.
        /// </summary>
        private void UpdatePaginationCommands()
        {
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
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
        /// Order matters: SetDateTime reads CurrentFinancialYear, which only SetAppStateAsync
        /// loads, and LoadDataAsync needs the date range SetDateTime sets.
        /// </summary>
        public async Task InitializeAsync()
        {
            await SetAppStateAsync();
            SetDateTime();
            await LoadDataAsync();
            
        }

        private void SetDateTime()
        {
            FromDateUnixMs = CurrentFinancialYear.StartDateUnix;
            ToDateUnixMs = CurrentFinancialYear.EndDateUnix;
        }

        /// <summary>
        /// Removing the handler before adding it keeps repeated calls from attaching it twice,
        /// which would reload twice for every app state change.
        /// </summary>
        private async Task SetAppStateAsync()
        {
            CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId);
            CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);
            _appState.PropertyChanged -= AppState_PropertyChanged;
            _appState.PropertyChanged += AppState_PropertyChanged;
        }
        /// <summary>
        /// An InvalidOperationException from either date check is shown in a message box and the
        /// reload is skipped; other exception types are not caught here. The page resets to 1
        /// because the new range may hold fewer pages.
        /// </summary>
        private async Task Search()
        {
            try
            {
                await _financialYearService.EnsureDateInFinancialYearAsync(FromDateUnixMs, _appState.CurrentFinancialYearId);
                await _financialYearService.EnsureDateInFinancialYearAsync(ToDateUnixMs, _appState.CurrentFinancialYearId);
                CurrentPage = 1;
                await LoadDataAsync();
            }
            catch (InvalidOperationException ex)
            {
                CMessageBox.Show(ex.Message, "خطا", CMessageBoxButton.OK, "E");
            }
        }
        /// <summary>
        /// Unlike LoadDataAsync, this query filters by date only, not company or year. It builds
        /// each path with HesabHelper from accounts loaded up to three parent levels deep.
        /// </summary>
        public async Task LoadDataAsync1()
        {
            if (_unitOfWork == null) return;

            try
            {
                var all = await _unitOfWork.SanadItems
                    .Query()
                    .Include(r => r.Hesab)
                    .ThenInclude(h => h.ParentAccount)
                    .ThenInclude(p => p.ParentAccount)
                    .ThenInclude(pp => pp.ParentAccount)
                    .Include(r => r.Sanad)
                    .Where(r => r.Sanad.TarikhSanadUnix >= FromDateUnixMs
                             && r.Sanad.TarikhSanadUnix <= ToDateUnixMs)
                    .OrderBy(r => r.Sanad.ShomareSanad)
                    .ToListAsync();

                var mapped = all.Select(r =>
                {
                    var hesab = r.Hesab;
                    var sanad = r.Sanad;

                    var fullPath = HesabHelper.BuildFullPath(hesab);

                    return new RizAsnadMali
                    {
                        ShomareSanad = sanad?.ShomareSanad ?? "",
                        Code = hesab?.Code ?? "",
                        HesabPath = fullPath,
                        MablaghBedehkar = r.MablaghBedehkar,
                        MablaghBestankar = r.MablaghBestankar,
                        TarikhSanadUnix = sanad?.TarikhSanadUnix ?? 0,
                        SharhSanad = sanad?.SharhSanad ?? "",
                        SharhRadif = r.SharhRadif,
                        VaziatSanad = sanad?.VaziatSanad ?? VaziatSanadEnum.Movaghat
                    };
                }).ToList();
                TotalAllBedehkar = mapped.Sum(i => i.MablaghBedehkar);
                TotalAllBestankar = mapped.Sum(i => i.MablaghBestankar);

                // Without a lower bound, an empty result gives 0 pages, so CanGoNext stays false.
                TotalPages = (int)Math.Ceiling(mapped.Count() / (double)PageSize);

                var paged = mapped
                    .Skip((CurrentPage - 1) * PageSize)
                    .Take(PageSize)
                    .ToList();

                Items.Clear();
                foreach (var item in paged)
                    Items.Add(item);

                TotalBedehkar = Items.Sum(i => i.MablaghBedehkar);
                TotalBestankar = Items.Sum(i => i.MablaghBestankar);
                OnPropertyChanged(nameof(Items));
                OnPropertyChanged(nameof(CurrentPage));
                OnPropertyChanged(nameof(TotalPages));
                OnPropertyChanged(nameof(TotalAllBedehkar));
                OnPropertyChanged(nameof(TotalAllBestankar));
                OnPropertyChanged(nameof(TotalBedehkar));
                OnPropertyChanged(nameof(TotalBestankar));
                UpdatePaginationCommands();
            }
            catch (Exception ex)
            {
                CMessageBox.Show(
                    "❌ خطا در بارگذاری داده‌ها:\n" + ex.Message,
                    "خطا",
                    CMessageBoxButton.OK,
                    "E");
            }
        }
        /// <summary>
        /// Fetches every matching item, filtered by company, year and the inclusive date range and
        /// ordered by ShomareSanad, then pages the list in memory. AsNoTracking keeps the loaded
        /// entities out of the change tracker.
        /// </summary>
        public async Task LoadDataAsync()
        {
            if (_unitOfWork == null) return;

            try
            {
                // The current company and year are read once here and used as the query filter.
                int companyId = _appState.CurrentCompanyId;
                int financialYearId = _appState.CurrentFinancialYearId;
                var all = await _unitOfWork.SanadItems
                    .Query()
                    .AsNoTracking()
                    .Include(r => r.Hesab)
                    .Include(r => r.Sanad)
                    .Where(r =>
                        r.Sanad.CompanyId == companyId &&
                        r.Sanad.FinancialYearId == financialYearId &&
                        r.Sanad.TarikhSanadUnix >= FromDateUnixMs &&
                        r.Sanad.TarikhSanadUnix <= ToDateUnixMs)
                    .OrderBy(r => r.Sanad.ShomareSanad)
                    .ToListAsync();

                // Missing navigation data falls back to empty strings, a date of 0 and the
                // Movaghat status, so a row is never dropped for a null Hesab or Sanad.
                var mapped = all.Select(r =>
                {
                    var hesab = r.Hesab;
                    var sanad = r.Sanad;

                    return new RizAsnadMali
                    {
                        ShomareSanad = sanad?.ShomareSanad ?? "",
                        Code = hesab?.Code ?? "",
                        HesabPath = hesab?.FullPath ?? "",
                        MablaghBedehkar = r.MablaghBedehkar,
                        MablaghBestankar = r.MablaghBestankar,
                        TarikhSanadUnix = sanad?.TarikhSanadUnix ?? 0,
                        SharhSanad = sanad?.SharhSanad ?? "",
                        SharhRadif = r.SharhRadif ?? "",
                        VaziatSanad = sanad?.VaziatSanad ?? VaziatSanadEnum.Movaghat
                    };
                }).ToList();
                TotalAllBedehkar = mapped.Sum(i => i.MablaghBedehkar);
                TotalAllBestankar = mapped.Sum(i => i.MablaghBestankar);

                // Zero rows still give one page. For example, 45 rows at 20 per page is 2.25,
                // which rounds up to 3 pages.
                TotalPages = System.Math.Max(
                    1,
                    (int)System.Math.Ceiling(mapped.Count / (double)PageSize)
                );

                // On page 3 of those 45 rows this skips 40 and takes the last 5.
                var paged = mapped
                    .Skip((CurrentPage - 1) * PageSize)
                    .Take(PageSize)
                    .ToList();

                Items.Clear();
                foreach (var item in paged)
                    Items.Add(item);

                // Page totals are summed from Items after the refill, so they match exactly what
                // is displayed.
                TotalBedehkar = Items.Sum(i => i.MablaghBedehkar);
                TotalBestankar = Items.Sum(i => i.MablaghBestankar);

                // These properties have plain setters, so the view is refreshed only by these
                // explicit notifications.
                OnPropertyChanged(nameof(Items));
                OnPropertyChanged(nameof(CurrentPage));
                OnPropertyChanged(nameof(TotalPages));
                OnPropertyChanged(nameof(TotalAllBedehkar));
                OnPropertyChanged(nameof(TotalAllBestankar));
                OnPropertyChanged(nameof(TotalBedehkar));
                OnPropertyChanged(nameof(TotalBestankar));
                UpdatePaginationCommands();
            }
            catch (Exception ex)
            {
                // Any failure is reported here. Items and the totals keep whatever state they had
                // reached when the exception was thrown.
                CMessageBox.Show(
                    "❌ خطا در بارگذاری داده‌ها:\n" + ex.Message,
                    "خطا",
                    CMessageBoxButton.OK,
                    "E");
            }
        }


        /// <summary>
        /// A company change keeps the current page and date range and reloads. A financial year
        /// change loads the new year, resets the range to its bounds and the page to 1, then
        /// reloads. Other property names are ignored, and the catch keeps errors from this event
        /// handler in a message box.
        /// </summary>
        private async void AppState_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                // nameof on a member access yields just the member name, "CurrentCompanyId", which
                // is what the app state passes in PropertyName.
                if(e.PropertyName == nameof(_appState.CurrentCompanyId))
                {
                    CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId);
                    await LoadDataAsync();
                }
                else if (e.PropertyName == nameof(_appState.CurrentFinancialYearId))
                {
                    CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);
                    SetDateTime();
                    CurrentPage = 1;
                    await LoadDataAsync();
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }
    }
}
