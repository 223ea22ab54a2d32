/*
 * Shows a paged, searchable list of Sanad records for the current company and financial year. It
 * also opens dialogs to add, edit, copy, delete, filter and summarise them, and exports PDFs. The
 * constructor wires the commands, picks a default season from today's month and starts
 * InitializeAsync, which loads the current company and year and subscribes to app-state changes
 * before the first load. Changes to search text, season, year, filter, page (through the page
 * commands) or the app's company or year lead to LoadSanadsAsync. That method builds one query
 * from all these inputs, keeps the full result in AllSanads and fills Sanads with the current
 * page. A one-slot semaphore keeps loads from running at the same time.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.Pdf;
using Lantavia.UI.ViewModels.Reports;
using Lantavia.UI.Views.Reports;
using Lantavia.UI.Views.SanadHa;


namespace Lantavia.UI.ViewModels.SanadHa
{
    /// <summary>
    /// ViewModel صفحه مدیریت اسناد حسابداری
    /// </summary>
    public class SanadHaViewModel : NotifyDataErrorBase
    {
        /// <summary>
        /// Source of the Sanads query used by LoadSanadsAsync and GeneratePdfAsync; the services
        /// below handle single-record reads, deletes and the current company and year.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly IServiceProvider _serviceProvider;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;
        private readonly ISanadService _sanadService;
        /// <summary>
        /// Allows one LoadSanadsAsync at a time; calls that overlap wait here, so their results
        /// replace Sanads and AllSanads one after another instead of mixing rows from two loads.
        /// </summary>
        private readonly SemaphoreSlim _loadLock = new SemaphoreSlim(1, 1);
        #region Properties
        private int _totalPages;
        private string _selectedYear;
        /// <summary>
        /// Holds one of the Seasons entries; LoadSanadsAsync turns it into a set of Mah values.
        /// </summary>
        private string _selectedSeason;
        private string _searchText;
        private FinancialYear _currentFinancialYear;
        private MyCompany _currentCompany;
        /// <summary>
        /// Null until a filter dialog is confirmed; after that it holds the dialog's view model,
        /// which ApplySandFilter reads on each load.
        /// </summary>
        private SanadFilterViewModel _currentFilter;
        /// <summary>
        /// لیست اسناد برای نمایش در Grid
        /// </summary>
        public ObservableCollection<SanadDisplay> Sanads { get; set; }
            = new ObservableCollection<SanadDisplay>();

        /// <summary>
        /// تمام اسناد بدون صفحه بندی
        /// </summary>
        public List<Sanad> AllSanads { get; set; }
            = new List<Sanad>();
        /// <summary>
        /// Rows per page, used both for TotalPages and for the Skip/Take offset, e.g. page 3 at 20
        /// rows skips 40 records and numbers the first row 41.
        /// </summary>
        public int PageSize { get; set; } = 20;
        /// <summary>
        /// Pages are 1-based throughout; LoadSanadsAsync resets this to 1 when there are no
        /// results.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// In LoadSanadsAsync the first four entries map to months 1–3, 4–6, 7–9 and 10–12; the
        /// fifth entry matches no case, so no month condition is added and the whole year is
        /// listed.
        /// </summary>
        public List<string> Seasons { get; } = new List<string> { "بهار", "تابستان", "پاییز", "زمستان", "کل سال" };
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves all services and commands unset; only the other constructor produces a working
        /// instance.
        /// </summary>
        public SanadHaViewModel()
        {

        }

        /// <summary>
        /// Each dependency is stored before the commands are created and before
        /// SetDefaultYearSeason, because setting the season already starts a load that reads
        /// _appState and _unitOfWork.
        /// </summary>
        public SanadHaViewModel(IUnitOfWork unitOfWork, IServiceProvider serviceProvider, IApplicationStateService appState, ISanadService sanadService, IFinancialYearService financialYearService, IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;
            _serviceProvider = serviceProvider;
            _appState = appState;
            _sanadService = sanadService;
            _financialYearService = financialYearService;
            _companyService = companyService;

            // Initialize Commands باید قبل از هر استفاده‌ای initialize بشن
            OpenAddDialogCommand = new RelayCommand(OpenAddDialog);
            OpenEditDialogCommand = new RelayCommand<SanadDisplay>(OpenEditDialog);
            CopySanadCommand = new AsyncRelayCommand<SanadDisplay>(CopySanadAsync);
            DeleteCommand = new AsyncRelayCommand<SanadDisplay>(DeleteSelectedAsync);
            GeneratePdfCommand = new AsyncRelayCommand<SanadDisplay>(GeneratePdfAsync);
            GenerateSanadListPdfCommand = new AsyncRelayCommand(GenerateSanadListPdfAsync);
            // Pagination Commands
            NextPageCommand = new RelayCommand(NextPage, CanGoNext);
            // CanGoNext and CanGoPrev are re-queried through UpdatePaginationCommands whenever
            // CurrentPage or TotalPages changes, so the buttons follow the loaded result.
            PrevPageCommand = new RelayCommand(PrevPage, CanGoPrev);

            //Filter Commands
            OpenFilterDialogCommand = new RelayCommand(OpenFilterDialog);

            ShowSanadSummaryCommand = new RelayCommand(ShowSanadSummary);

            // Setting SelectedSeason here already starts a LoadSanadsAsync; if app state has no
            // company or year id yet, that load just clears the grid, and the semaphore keeps it
            // from overlapping the load started by InitializeAsync.
            SetDefaultYearSeason();

            // حالا LoadSanadsAsync رو صدا بزن
            _ = InitializeAsync();
        }
        #endregion

        #region Commands
        public ICommand OpenAddDialogCommand { get; }
        public ICommand OpenEditDialogCommand { get; set; }
        public ICommand CopySanadCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand GeneratePdfCommand { get; set; }
        public ICommand ExportExcelCommand { get; set; }
        public ICommand GenerateSanadListPdfCommand { get; set; }
        public ICommand GenerateSanadListExcelCommand { get; }
        /// <summary>
        /// Enabled by CanGoNext and CanGoPrev; NextPage and PrevPage also recheck the bounds before
        /// changing CurrentPage.
        /// </summary>
        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }
        public ICommand OpenFilterDialogCommand { get; }

        public ICommand ShowSanadSummaryCommand { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Awaits the state setup before loading, so CurrentCompany and CurrentFinancialYear are
        /// assigned before the list that the PDF export pairs them with.
        /// </summary>
        private async Task InitializeAsync()
        {
            await SetAppStateAsync();
            await LoadSanadsAsync();
        }

        private async Task SetAppStateAsync()
        {
            // Loads the company and year entities for the ids held in app state; the list PDF
            // receives these entities, while the query filters on the ids directly.
            CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, asNoTracking: false);
            CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, asNoTracking: false);

            // Removing before adding keeps a single subscription if this method runs more than
            // once, so one app-state change triggers one reload instead of several.
            _appState.PropertyChanged -= AppState_PropertyChanged;
            _appState.PropertyChanged += AppState_PropertyChanged;
        }

        /// <summary>
        /// As an async void command handler, any exception must be caught inside, which the try
        /// does; a failure while building the view model or the window is shown in a message box.
        /// </summary>
        private async void OpenAddDialog()
        {
            try
            {
                // فقط ViewModel رو از DI بگیر
                var viewModel = _serviceProvider.GetRequiredService<AddEditSanadViewModel>();

                // مقداردهی اولیه
                await viewModel.InitializeAsync();

                // ساخت پنجره
                var window = new AddEditSanadWindow(viewModel)
                {
                    Owner = Application.Current.MainWindow,
                    Title = "سند حسابداری جدید"
                };
                WindowSizeHelper.CenterOnOwnerOrWorkArea(window);
                // In WPF, ShowDialog returns true only when the dialog sets DialogResult to true;
                // closing or cancelling gives false or null and skips the reload.
                var result = window.ShowDialog();

                if (result == true)
                {
                    // Refresh list
                    await LoadSanadsAsync();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در افزودن سند جدید: {ex.Message}", "خطا", "E");
            }
        }

        /// <summary>
        /// Checks that the record still exists before building the editor, so a Sanad removed since
        /// the list loaded gives a not-found message instead of an empty form; the editor then
        /// loads the record itself by Id.
        /// </summary>
        private async void OpenEditDialog(SanadDisplay sanadDisplay)
        {
            if (sanadDisplay == null) return;

            try
            {
                // Read without change tracking only for the existence check; this entity is not
                // passed on to the editor.
                var sanad = await _sanadService.GetByIdAsync(sanadDisplay.Id, asNoTracking: true);

                if (sanad == null)
                {
                    CMessageBox.Show("سند مورد نظر یافت نشد.", "خطا", CMessageBoxButton.OK, "E");
                    return;
                }

                // فقط ViewModel رو از DI بگیر
                var viewModel = _serviceProvider.GetRequiredService<AddEditSanadViewModel>();

                // مقداردهی با Id سند
                await viewModel.InitializeAsync(sanadDisplay.Id);

                var window = new AddEditSanadWindow(viewModel)
                {
                    Owner = Application.Current.MainWindow,
                    Title = "ویرایش سند حسابداری"
                };
                WindowSizeHelper.CenterOnOwnerOrWorkArea(window);
                var result = window.ShowDialog();

                if (result == true)
                {
                    // Refresh list
                    await LoadSanadsAsync();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در ویرایش سند: {ex.Message}", "خطا", "E");
            }
        }

        /// <summary>
        /// Follows the edit flow but asks for confirmation first and initialises the editor with
        /// isCopy: true; the confirmation text tells the user the copy only exists once they save
        /// in the opened form.
        /// </summary>
        private async Task CopySanadAsync(SanadDisplay sanadDisplay)
        {
            if (sanadDisplay == null) return;

            try
            {
                // پرسش تأیید
                var confirm = CMessageBox.Show(
                    $"آیا از کپی سند شماره {sanadDisplay.ShomareSanad} مطمئن هستید؟\n\n درصورت تمایل به کپی سند، روی بله کلیک کنید و بعد از باز شدن فرم سند روی ذخیره کلیک کنید"
                    ,
                    "تأیید کپی",
                    CMessageBoxButton.YesNo,
                    "W");

                // Only an explicit No stops here; any other result continues with the copy.
                if (confirm == CMessageBoxResult.No) return;

                // بازیابی کامل سند از منبع داده
                var sanad = await _sanadService.GetByIdAsync(sanadDisplay.Id, asNoTracking: true);

                if (sanad == null)
                {
                    CMessageBox.Show("سند مورد نظر یافت نشد.", "خطا", CMessageBoxButton.OK, "E");
                    return;
                }

                var viewModel = _serviceProvider.GetRequiredService<AddEditSanadViewModel>();
                // مقداردهی کامل ViewModel
                await viewModel.InitializeAsync(sanadDisplay.Id, isCopy: true);

                var window = new AddEditSanadWindow(viewModel)
                {
                    Owner = Application.Current.MainWindow,
                    Title = "کپی سند حسابداری"
                };
                WindowSizeHelper.CenterOnOwnerOrWorkArea(window);
                var result = window.ShowDialog();

                if (result == true)
                {
                    await LoadSanadsAsync();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در کپی سند: {ex.Message}", "خطا", "E");
            }
        }

        /// <summary>
        /// Deletes by Id after confirmation, then reloads before showing success, so the row is
        /// already gone from the grid when the message appears. If the delete throws, no reload
        /// happens and the error message is shown instead.
        /// </summary>
        private async Task DeleteSelectedAsync(SanadDisplay sanadDisplay)
        {
            if (sanadDisplay == null) return;

            try
            {
                // پرسش تأیید
                var confirm = CMessageBox.Show(
                    $"آیا از حذف سند شماره {sanadDisplay.ShomareSanad} مطمئن هستید؟",
                    "تأیید حذف",
                    CMessageBoxButton.YesNo,
                    "W");

                if (confirm == CMessageBoxResult.No) return;

                await _sanadService.DeleteAsync(sanadDisplay.Id);

                await LoadSanadsAsync();

                CMessageBox.Show("سند با موفقیت حذف شد.", "حذف سند", CMessageBoxButton.OK, "I");
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در حذف سند: {ex.Message}", "خطا", "E");
            }
        }

        /// <summary>
        /// Seeds the dialog's view model from the current filter with CopyFrom; only a confirmed
        /// dialog assigns CurrentFilter and reloads.
        /// </summary>
        private void OpenFilterDialog()
        {
            var filterViewModel = AppBootstrapper.ServiceProvider.GetRequiredService<SanadFilterViewModel>();

            // در صورت وجود فیلتر قبلی، مقادیر را کپی کنید
            if (CurrentFilter != null)
            {
                filterViewModel.CopyFrom(CurrentFilter);
            }
            var window = new SanadFilterWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = filterViewModel
            };
            WindowSizeHelper.CenterOnOwnerOrWorkArea(window);
            var result = window.ShowDialog();

            if (result == true)
            {
                // ذخیره فیلتر انتخاب شده
                CurrentFilter = filterViewModel;

                // بارگذاری مجدد لیست با در نظر گرفتن فیلترها
                CurrentPage = 1;
                // The page goes back to 1 first because the filtered result may have fewer pages;
                // the load task is not awaited, so this method returns before the grid updates.
                LoadSanadsAsync();
            }

        }

        /// <summary>
        /// Summarises AllSanads, the full filtered result of the last load across all pages, not
        /// only the rows visible in Sanads.
        /// </summary>
        private void ShowSanadSummary()
        {
            var viewModel = new SanadSummaryViewModel();
            viewModel.CalculateSummary(AllSanads);
            var window = new SanadSummaryWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = viewModel
            };
            WindowSizeHelper.CenterOnOwnerOrWorkArea(window);
            window.ShowDialog();
        }

        /// <summary>
        /// بارگذاری مجدد لیست اسناد از دیتابیس
        /// </summary>
        public async Task LoadSanadsAsync()
        {
            // Waiting before the try means the Release in finally only runs for a call that
            // actually holds the slot.
            await _loadLock.WaitAsync();
            try
            {
                // An id of 0 is treated as no company or year selected: the grid is cleared and no
                // query runs, while AllSanads and TotalPages keep their previous values.
                if (_appState.CurrentCompanyId == 0 ||
                   _appState.CurrentFinancialYearId == 0)
                {
                    Sanads.Clear();
                    return;
                }




                // Base query limited to the current company and financial year with items and
                // their Hesab included; each later step only adds Where clauses, so all conditions
                // combine with AND.
                var sanadHaQuery = _unitOfWork.Sanads
                    .Query()
                    .Include(x => x.SanadItems)
                        .ThenInclude(i => i.Hesab)
                    .AsNoTracking()
                    .Where(h => h.CompanyId == _appState.CurrentCompanyId && h.FinancialYearId == _appState.CurrentFinancialYearId);

                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    var search = SearchText.Trim();

                    // Numeric input also matches item amounts, e.g. "1500" keeps a Sanad whose
                    // SharhSanad or ShomareSanad contains 1500, or any item whose MablaghBedehkar
                    // or MablaghBestankar equals exactly 1500.
                    if (decimal.TryParse(search, out decimal searchAmount))
                    {
                        sanadHaQuery = sanadHaQuery.Where(h =>
            h.SharhSanad.Contains(search) ||
            h.ShomareSanad.Contains(search) ||
            h.SanadItems.Any(r => r.MablaghBedehkar == searchAmount || r.MablaghBestankar == searchAmount)
        );
                    }
                    else
                    {
                        // Lowers both the search text and the columns so text matches regardless
                        // of letter case; amounts are not searched in this branch.
                        var lowered = search.ToLower();

                        sanadHaQuery = sanadHaQuery.Where(h =>
                            h.SharhSanad.ToLower().Contains(lowered) ||
                            h.ShomareSanad.ToLower().Contains(lowered)
                        );
                    }
                }

                // Stays null for the fifth Seasons entry or any value that is not a season, which
                // leaves Mah unfiltered.
                int[] months = null;

                switch (SelectedSeason)
                {
                    case "بهار": months = new int[] { 1, 2, 3 }; break;
                    case "تابستان": months = new int[] { 4, 5, 6 }; break;
                    case "پاییز": months = new int[] { 7, 8, 9 }; break;
                    case "زمستان": months = new int[] { 10, 11, 12 }; break;
                }

                if (months != null)
                {
                    // Whenever a season is chosen, Sanads with a null Mah are excluded.
                    sanadHaQuery = sanadHaQuery.Where(h => h.Mah.HasValue && months.Contains(h.Mah.Value));
                }

                // The dialog filter runs after search and season, so it narrows the same query
                // further.
                sanadHaQuery = ApplySandFilter(sanadHaQuery);
                // کل داده در AllSanads قرار می‌گیرد
                AllSanads = await sanadHaQuery.ToListAsync();

                // پس از لود داده
                var totalCount = await sanadHaQuery.CountAsync();

                // Rounds up: 45 matches at 20 per page gives 2.25, so 3 pages, and 0 matches gives
                // 0 pages. The following check moves CurrentPage onto the last page, or to 1 when
                // there are no results; e.g. page 5 with 3 pages becomes page 3.
                TotalPages = (int)Math.Ceiling((double)totalCount / PageSize);

                // بررسی مجدد صفحه جاری
                if (CurrentPage > TotalPages)
                    CurrentPage = TotalPages > 0 ? TotalPages : 1;


                // Nulls in ShomareSanadFinal map to int.MaxValue so Sanads without a final number
                // sort after numbered ones, with ShomareSanad breaking ties. Totals are computed
                // in the query: Ekhtelaf is the MablaghBedehkar sum minus the MablaghBestankar
                // sum, e.g. 1000 and 800 give 200.
                var pagedSanads = await sanadHaQuery
                .OrderBy(h => h.ShomareSanadFinal ?? int.MaxValue)
                .ThenBy(h => h.ShomareSanad)
                .Skip((CurrentPage - 1) * PageSize)
                .Take(PageSize)
                .Select(h => new SanadDisplay
                {
                    Id = h.Id,
                    ShomareSanad = h.ShomareSanad,
                    ShomareSanadFinal = h.ShomareSanadFinal,
                    TarikhSanadUnix = h.TarikhSanadUnix,
                    SharhSanad = h.SharhSanad,
                    VaziatSanad = h.VaziatSanad,
                    NoeSanad = h.NoeSanad,
                    JamBedehkar = h.SanadItems.Sum(r => r.MablaghBedehkar),
                    JamBestankar = h.SanadItems.Sum(r => r.MablaghBestankar),
                    Ekhtelaf = h.SanadItems.Sum(r => r.MablaghBedehkar) - h.SanadItems.Sum(r => r.MablaghBestankar),
                })
                .ToListAsync();

                // پاک کردن لیست قبلی
                Sanads.Clear();
                // اضافه کردن همه اسناد به لیست نمایش
                int rowNumber = 1 + (CurrentPage - 1) * PageSize;
                // RowNumber continues across pages, so page 2 at 20 rows starts at 21.
                foreach (var s in pagedSanads)
                {
                    s.RowNumber = rowNumber++;
                    Sanads.Add(s);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown and swallowed here, so callers that start a load without
                // awaiting it still see a completed task, and the finally releases the slot in
                // every case.
                MessageBox.Show($"خطا در فراخوانی داده‌ها:\n{ex.Message}",
                         "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _loadLock.Release();
            }
        }

        /// <summary>
        /// Maps today's month to the season whose range LoadSanadsAsync uses; any month not in 1–9,
        /// including values outside 1–12, falls to the fourth Seasons entry.
        /// </summary>
        private void SetDefaultYearSeason()
        {
            var month = DateConverter.GetTodayPersianMonth();
            if (month >= 1 && month <= 3) SelectedSeason = "بهار";
            else if (month >= 4 && month <= 6) SelectedSeason = "تابستان";
            else if (month >= 7 && month <= 9) SelectedSeason = "پاییز";
            else SelectedSeason = "زمستان";
        }

        /// <summary>
        /// اعمال فیلترهای جدید بر روی کوئری اسناد
        /// </summary>
        private IQueryable<Sanad> ApplySandFilter(IQueryable<Sanad> sanadHaQuery)
        {
            // Changes nothing unless a filter exists and reports HasAnyFilter; each bound with a
            // value adds one condition, e.g. FromMablaghBedehkar 1000 and ToMablaghBedehkar 5000
            // keep Sanads whose MablaghBedehkar total is between 1000 and 5000 inclusive.
            if (CurrentFilter != null && CurrentFilter.HasAnyFilter)
            {
                // فیلتر تاریخ شروع
                if (CurrentFilter.StartDateUnixMs.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.TarikhSanadUnix >= CurrentFilter.StartDateUnixMs.Value);
                // فیلتر تاریخ پایان
                if (CurrentFilter.EndDateUnixMs.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.TarikhSanadUnix <= CurrentFilter.EndDateUnixMs.Value);
                // فیلتر بدهکار
                if (CurrentFilter.FromMablaghBedehkar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Sum(i => i.MablaghBedehkar) >= CurrentFilter.FromMablaghBedehkar.Value);
                // Amount bounds compare per-Sanad sums of item amounts, so a single large item and
                // several small ones with the same total are treated alike.
                if (CurrentFilter.ToMablaghBedehkar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Sum(i => i.MablaghBedehkar) <= CurrentFilter.ToMablaghBedehkar.Value);
                // فیلتر بستانکار
                if (CurrentFilter.FromMablaghBestankar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Sum(i => i.MablaghBestankar) >= CurrentFilter.FromMablaghBestankar.Value);
                if (CurrentFilter.ToMablaghBestankar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Sum(i => i.MablaghBestankar) <= CurrentFilter.ToMablaghBestankar.Value);

                // شماره سند
                if (!string.IsNullOrWhiteSpace(CurrentFilter.ShomareSanad))
                    sanadHaQuery = sanadHaQuery.Where(s => s.ShomareSanad.Contains(CurrentFilter.ShomareSanad));
                // شرح سند
                if (!string.IsNullOrWhiteSpace(CurrentFilter.SharhSanad))
                    sanadHaQuery = sanadHaQuery.Where(s => s.SharhSanad.Contains(CurrentFilter.SharhSanad));
                // سازماندهی فیلترهای اسناد، بدهکار حساب
                if (CurrentFilter.BedehkarHesab != null)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Any(i => i.HesabId == CurrentFilter.BedehkarHesab.Id && i.MablaghBedehkar > 0));
                //سازماندهی فیلترهای اسناد، بستانکار حساب
                if (CurrentFilter.BestankarHesab != null)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Any(i => i.HesabId == CurrentFilter.BestankarHesab.Id && i.MablaghBestankar > 0));
                // فیلتر شماره ردیف بدهکار
                if (CurrentFilter.FromRowMablaghBedehkar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems
                        .Count(i => i.MablaghBedehkar > 0) >= Math.Max(CurrentFilter.FromRowMablaghBedehkar.Value, 1));
                if (CurrentFilter.ToRowMablaghBedehkar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => CurrentFilter.ToRowMablaghBedehkar.Value >= 1 && s.SanadItems
                        .Any(i => i.MablaghBedehkar > 0));

                // فیلتر شماره ردیف بستانکار
                if (CurrentFilter.FromRowMablaghBestankar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems
                        .Count(i => i.MablaghBestankar > 0) >= Math.Max(CurrentFilter.FromRowMablaghBestankar.Value, 1));
                if (CurrentFilter.ToRowMablaghBestankar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => CurrentFilter.ToRowMablaghBestankar.Value >= 1 && s.SanadItems
                        .Any(i => i.MablaghBestankar > 0));
            }
            // Returns the input query unchanged when no filter applies.
            return sanadHaQuery;
        }

        /// <summary>
        /// Reloads the full Sanad with items and Hesab by Id, because the display row holds only
        /// totals; nothing happens if the record no longer exists.
        /// </summary>
        private async Task GeneratePdfAsync(SanadDisplay sanad)
        {
            if (sanad == null) return;

            var entity = await _unitOfWork.Sanads
                .Query()
                .Include(x => x.SanadItems)
                    .ThenInclude(i => i.Hesab)
                .FirstOrDefaultAsync(x => x.Id == sanad.Id);

            if (entity != null)
            {
                PdfService.CreateSanadPdfAsync(entity);
            }
        }

        /// <summary>
        /// Exports only the rows of the current page held in Sanads, together with the company,
        /// year and selected season; an empty page shows a warning instead.
        /// </summary>
        private async Task GenerateSanadListPdfAsync()
        {
            if (Sanads == null || !Sanads.Any())
            {
                MessageBox.Show(
                    "هیچ سندی برای خروجی گرفتن وجود ندارد.",
                    "هشدار",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            try
            {
                await PdfService.CreateSanadListPdfAsync(
                    Sanads.ToList(),
                    CurrentCompany,
                    CurrentFinancialYear,
                    SelectedSeason);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"خطا در تولید PDF لیست اسناد\n{ex}",
                    "خطا",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// A different value notifies and refreshes the page commands' enabled state but does not
        /// reload; the callers that change the page start the load themselves.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                if (_currentPage != value)
                {
                    _currentPage = value;
                    OnPropertyChanged();
                    UpdatePaginationCommands();
                }
            }
        }

        /// <summary>
        /// Set by LoadSanadsAsync after counting; a change re-enables or disables the page
        /// commands.
        /// </summary>
        public int TotalPages
        {
            get => _totalPages;
            set
            {
                if (_totalPages != value)
                {
                    _totalPages = value;
                    OnPropertyChanged();
                    UpdatePaginationCommands();
                }
            }
        }

        /// <summary>
        /// Starts the reload without awaiting it, so the page number changes at once and the rows
        /// follow when the load finishes.
        /// </summary>
        private void NextPage()
        {
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                LoadSanadsAsync();
            }
        }

        private void PrevPage()
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                LoadSanadsAsync();
            }
        }

        private bool CanGoNext() => CurrentPage < TotalPages;
        private bool CanGoPrev() => CurrentPage > 1;

        /// <summary>
        /// RaiseCanExecuteChanged makes bound buttons re-query CanGoNext and CanGoPrev; the as-cast
        /// skips a command that is not a RelayCommand.
        /// </summary>
        private void UpdatePaginationCommands()
        {
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Accepts exactly four characters that parse as an int, e.g. "1403" passes, while "140" or
        /// "14a3" records an error; a load starts only when the view model has no recorded errors.
        /// </summary>
        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                if (_selectedYear != value)
                {
                    _selectedYear = value;
                    ClearErrors(nameof(SelectedYear));

                    if (string.IsNullOrWhiteSpace(_selectedYear))
                    {
                        AddError(nameof(SelectedYear), "سال نباید خالی باشد");
                    }
                    else if (_selectedYear.Length != 4 || !int.TryParse(_selectedYear, out _))
                    {
                        AddError(nameof(SelectedYear), "سال باید یک عدد 4 رقمی باشد (مثلاً 1403)");
                    }

                    OnPropertyChanged(nameof(SelectedYear));

                    if (!HasErrors && int.TryParse(_selectedYear, out int year))
                    {
                        LoadSanadsAsync();
                    }
                }
            }
        }

        /// <summary>
        /// A new season reloads but keeps CurrentPage; LoadSanadsAsync pulls the page back if the
        /// new result has fewer pages.
        /// </summary>
        public string SelectedSeason
        {
            get => _selectedSeason;
            set
            {
                if (_selectedSeason != value)
                {
                    _selectedSeason = value;
                    OnPropertyChanged();
                    _ = LoadSanadsAsync();
                }
            }
        }

        /// <summary>
        /// Each change returns to page 1 and starts a reload, so typing can start one load per
        /// keystroke; the semaphore keeps them from running at the same time.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged();
                    CurrentPage = 1;
                    LoadSanadsAsync();
                }
            }
        }

        public FinancialYear CurrentFinancialYear { get => _currentFinancialYear; set => SetProperty(ref _currentFinancialYear, value); }
        public MyCompany CurrentCompany { get => _currentCompany; set => SetProperty(ref _currentCompany, value); }
        /// <summary>
        /// Also raises notifications for IsFilterActive and FilterButtonText, which are computed
        /// from the filter and have no setters of their own.
        /// </summary>
        public SanadFilterViewModel CurrentFilter
        {
            get => _currentFilter;
            set
            {
                _currentFilter = value;
                OnPropertyChanged(nameof(CurrentFilter));
                OnPropertyChanged(nameof(IsFilterActive));
                OnPropertyChanged(nameof(FilterButtonText));
            }
        }


        public bool IsFilterActive => CurrentFilter?.HasAnyFilter ?? false;
        /// <summary>
        /// Adds the active condition count to the label, e.g. three active conditions show the
        /// label followed by (3).
        /// </summary>
        public string FilterButtonText
        {
            get
            {
                if (CurrentFilter == null || !CurrentFilter.HasAnyFilter)
                    return "فیلتر";
                return $"فیلتر ({CurrentFilter.ActiveFilterCount})";
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Reloads the matching entity and then the list when the company or year id changes in app
        /// state; other property changes are ignored. As an async void handler, it catches and
        /// shows its own errors.
        /// </summary>
        private async void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(IApplicationStateService.CurrentCompanyId))
                {
                    CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, asNoTracking: false);

                    // بارگذاری مجدد اسناد
                    await LoadSanadsAsync();
                }
                else if (e.PropertyName == nameof(IApplicationStateService.CurrentFinancialYearId))
                {
                    CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, asNoTracking: false);

                    // بارگذاری مجدد اسناد
                    await LoadSanadsAsync();
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }
        #endregion

    }
}
