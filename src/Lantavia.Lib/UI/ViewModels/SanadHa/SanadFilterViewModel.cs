/*
 * Holds the criteria of a filter dialog for vouchers of type Sanad and turns them into a narrowed
 * IQueryable of Sanad. The runtime constructor wires the two window commands and starts an
 * asynchronous load of the current company's accounts and the current financial year. When that
 * load finishes, it fills any still-empty date bound with the year's bounds. HasAnyFilter and
 * ActiveFilterCount compare the current values against those defaults. ApplySandFilter then adds
 * one Where clause per set criterion, and CopyFrom moves criteria between instances.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;

namespace Lantavia.UI.ViewModels.SanadHa
{
    /// <summary>
    /// ViewModel برای فیلتر سند‌ها
    /// همه فیلدها nullable هستند و در لود، به صورت پیش‌فرض سال مالی جاری تنظیم می‌شوند
    /// </summary>
    public class SanadFilterViewModel: ViewModelBase
    {
        /// <summary>
        /// These services are assigned only by the runtime constructor, so an instance built with
        /// the parameterless constructor has them null, and its commands are null too.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;

        /// <summary>
        /// Design-time constructor
        /// </summary>
        public SanadFilterViewModel()
        {

        }

        /// <summary>
        /// Runtime constructor
        /// </summary>
        public SanadFilterViewModel(
            IUnitOfWork unitOfWork,
            IApplicationStateService appState,
             IFinancialYearService financialYearService)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            _financialYearService = financialYearService;

            // Both commands take the dialog's Window as their parameter, so the view must bind the
            // window itself as CommandParameter.
            ClearFiltersCommand = new RelayCommand<System.Windows.Window>(ClearFiltersAndClose);
            ApplyCommand = new RelayCommand<System.Windows.Window>(Apply);

            // لود اولیه حساب‌ها
            _ = LoadAccountsAsync();
        }

        #region Filter Properties

        /// <summary>
        /// تاریخ شروع بازه (Unix milliseconds) - پیش‌فرض: شروع سال مالی جاری
        /// </summary>
        private long? _startDateUnixMs;
        public long? StartDateUnixMs
        {
            get => _startDateUnixMs;
            set => SetProperty(ref _startDateUnixMs, value);
        }

        /// <summary>
        /// تاریخ پایان بازه (Unix milliseconds) - پیش‌فرض: پایان سال مالی جاری
        /// </summary>
        private long? _endDateUnixMs;
        public long? EndDateUnixMs
        {
            get => _endDateUnixMs;
            set => SetProperty(ref _endDateUnixMs, value);
        }

        /// <summary>
        /// از مبلغ بدهکار (روی ردیف‌های سند)
        /// </summary>
        private decimal? _fromMablaghBedehkar;
        public decimal? FromMablaghBedehkar
        {
            get => _fromMablaghBedehkar;
            set => SetProperty(ref _fromMablaghBedehkar, value);
        }

        /// <summary>
        /// تا مبلغ بدهکار (روی ردیف‌های سند)
        /// </summary>
        private decimal? _toMablaghBedehkar;
        public decimal? ToMablaghBedehkar
        {
            get => _toMablaghBedehkar;
            set => SetProperty(ref _toMablaghBedehkar, value);
        }

        /// <summary>
        /// از مبلغ بستانکار (روی ردیف‌های سند)
        /// </summary>
        private decimal? _fromMablaghBestankar;
        public decimal? FromMablaghBestankar
        {
            get => _fromMablaghBestankar;
            set => SetProperty(ref _fromMablaghBestankar, value);
        }

        /// <summary>
        /// تا مبلغ بستانکار (روی ردیف‌های سند)
        /// </summary>
        private decimal? _toMablaghBestankar;
        public decimal? ToMablaghBestankar
        {
            get => _toMablaghBestankar;
            set => SetProperty(ref _toMablaghBestankar, value);
        }

        /// <summary>
        /// حساب مورد نظر که باید بدهکار باشد
        /// </summary>
        private Hesab _bedehkarHesab;
        public Hesab BedehkarHesab
        {
            get => _bedehkarHesab;
            set => SetProperty(ref _bedehkarHesab, value);
        }

        /// <summary>
        /// حساب مورد نظر که باید بستانکار باشد
        /// </summary>
        private Hesab _bestankarHesab;
        public Hesab BestankarHesab
        {
            get => _bestankarHesab;
            set => SetProperty(ref _bestankarHesab, value);
        }

        /// <summary>
        /// لیست تمام حساب‌های شرکت (برای نمایش در ComboBox)
        /// </summary>
        private IEnumerable<Hesab> _allAccounts;
        public IEnumerable<Hesab> AllAccounts
        {
            get => _allAccounts;
            set => SetProperty(ref _allAccounts, value);
        }

        /// <summary>
        /// بارگیری حساب‌ها و تنظیم پیش‌فرض تاریخ‌ها
        /// </summary>
        private async Task LoadAccountsAsync()
        {
            // لود حساب‌ها
            AllAccounts = await _unitOfWork.Hesabs
                .Query()
                .Where(h => h.CompanyId == _appState.CurrentCompanyId &&
                           h.FinancialYearId == _appState.CurrentFinancialYearId)
                .AsNoTracking()
                .ToListAsync();

            // The year is read after the accounts, and the date defaults below depend on it, so
            // these steps stay in this order.
            CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);

            // تنظیم پیش‌فرض تاریخ‌ها به سال مالی جاری
            if (!StartDateUnixMs.HasValue)
                StartDateUnixMs = CurrentFinancialYear.StartDateUnix;

            // Each bound is filled only while it is null, so a value already set, for example by
            // CopyFrom before the load completes, is kept.
            if (!EndDateUnixMs.HasValue)
                EndDateUnixMs = CurrentFinancialYear.EndDateUnix;
        }

        /// <summary>
        /// شماره سند (جستجوی بخشی)
        /// </summary>
        private string _shomareSanad;
        public string ShomareSanad
        {
            get => _shomareSanad;
            set => SetProperty(ref _shomareSanad, value);
        }

        /// <summary>
        /// شرح سند (جستجوی بخشی)
        /// </summary>
        private string _sharhSanad;
        public string SharhSanad
        {
            get => _sharhSanad;
            set => SetProperty(ref _sharhSanad, value);
        }

        /// <summary>
        /// از ردیف مبلغ بدهکار
        /// </summary>
        private decimal? _fromRowMablaghBedehkar;
        public decimal? FromRowMablaghBedehkar
        {
            get => _fromRowMablaghBedehkar;
            set => SetProperty(ref _fromRowMablaghBedehkar, value);
        }

        /// <summary>
        /// تا ردیف مبلغ بدهکار
        /// </summary>
        private decimal? _toRowMablaghBedehkar;
        public decimal? ToRowMablaghBedehkar
        {
            get => _toRowMablaghBedehkar;
            set => SetProperty(ref _toRowMablaghBedehkar, value);
        }

        /// <summary>
        /// از ردیف مبلغ بستانکار
        /// </summary>
        private decimal? _fromRowMablaghBestankar;
        public decimal? FromRowMablaghBestankar
        {
            get => _fromRowMablaghBestankar;
            set => SetProperty(ref _fromRowMablaghBestankar, value);
        }

        /// <summary>
        /// تا ردیف مبلغ بستانکار
        /// </summary>
        private decimal? _toRowMablaghBestankar;
        public decimal? ToRowMablaghBestankar
        {
            get => _toRowMablaghBestankar;
            set => SetProperty(ref _toRowMablaghBestankar, value);
        }

        /// <summary>
        /// سال مالی جاری
        /// </summary>
        private FinancialYear _currentFinancialYear;
        public FinancialYear CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }
        #endregion

        #region Commands

        /// <summary>
        /// Created only in the runtime constructor and never replaced afterwards.
        /// </summary>
        public ICommand ClearFiltersCommand { get; }
        public ICommand ApplyCommand { get; }

        /// <summary>
        /// Resets the dates to the bounds of CurrentFinancialYear rather than to null, which
        /// HasAnyFilter treats as "no date filter". It reads CurrentFinancialYear directly, so it
        /// relies on LoadAccountsAsync having set it.
        /// </summary>
        private void ClearFilters()
        {
            StartDateUnixMs = CurrentFinancialYear.StartDateUnix;
            EndDateUnixMs = CurrentFinancialYear.EndDateUnix;
            FromMablaghBedehkar = null;
            ToMablaghBedehkar = null;
            FromMablaghBestankar = null;
            ToMablaghBestankar = null;
            BedehkarHesab = null;
            BestankarHesab = null;
            ShomareSanad = null;
            SharhSanad = null;
            FromRowMablaghBedehkar = null;
            ToRowMablaghBedehkar = null;
            FromRowMablaghBestankar = null;
            ToRowMablaghBestankar = null;
            // ActiveFilterCount has no backing field, so bindings to it are refreshed by raising
            // its change notification here.
            OnPropertyChanged(nameof(ActiveFilterCount));
        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog return
        /// true.
        /// </summary>
        private void Apply(System.Windows.Window window)
        {
            window.DialogResult = true;
        }

        /// <summary>
        /// Also returns true, so the caller handles a cleared filter the same way as an applied one
        /// and re-runs its query with the defaults.
        /// </summary>
        private void ClearFiltersAndClose(System.Windows.Window window )
        {
            ClearFilters();
            window.DialogResult = true;
        }

        #endregion

        #region Computed Properties

        /// <summary>
        /// بررسی می‌کند آیا حداقل یک فیلتر فعال است یا خیر
        /// </summary>
        public bool HasAnyFilter
        {
            get
            {
                // Until the financial year has loaded, the default dates are unknown, so no filter
                // is reported and ApplySandFilter returns its input unchanged.
                if (CurrentFinancialYear == null) return false;

                // A date bound counts only when it differs from the year's bound. If both equal
                // the year's start and end, and every other criterion is null or whitespace, the
                // result is false.
                return StartDateUnixMs != CurrentFinancialYear.StartDateUnix ||
                       EndDateUnixMs != CurrentFinancialYear.EndDateUnix ||
                       FromMablaghBedehkar.HasValue ||
                       ToMablaghBedehkar.HasValue ||
                       FromMablaghBestankar.HasValue ||
                       ToMablaghBestankar.HasValue ||
                       BedehkarHesab != null ||
                       BestankarHesab != null ||
                       !string.IsNullOrWhiteSpace(ShomareSanad) ||
                       !string.IsNullOrWhiteSpace(SharhSanad) ||
                       FromRowMablaghBedehkar.HasValue ||
                       ToRowMablaghBedehkar.HasValue ||
                       FromRowMablaghBestankar.HasValue ||
                       ToRowMablaghBestankar.HasValue;
            }
        }

        /// <summary>
        /// تعداد فیلترهای فعال
        /// </summary>
        public int ActiveFilterCount
        {
            get
            {
                // Counts groups, not fields. Setting FromMablaghBedehkar 100 and ToMablaghBedehkar
                // 500 adds one, and changing both dates adds one. The result therefore ranges from
                // 0 to 9.
                int count = 0;
                // The date group is skipped while CurrentFinancialYear is null, but the other
                // groups are still counted.
                if (CurrentFinancialYear != null &&
                    (StartDateUnixMs != CurrentFinancialYear.StartDateUnix ||
                    EndDateUnixMs != CurrentFinancialYear.EndDateUnix))
                {
                    count++;
                }
                if (FromMablaghBedehkar.HasValue || ToMablaghBedehkar.HasValue) count++;
                if (FromMablaghBestankar.HasValue || ToMablaghBestankar.HasValue) count++;
                if (BedehkarHesab != null) count++;
                if (BestankarHesab != null) count++;
                if (!string.IsNullOrWhiteSpace(ShomareSanad)) count++;
                if (!string.IsNullOrWhiteSpace(SharhSanad)) count++;
                if (FromRowMablaghBedehkar.HasValue || ToRowMablaghBedehkar.HasValue) count++;
                if (FromRowMablaghBestankar.HasValue || ToRowMablaghBestankar.HasValue) count++;
                return count;
            }
        }

        #endregion

        #region Filter Methods

        /// <summary>
        /// Copy از فیلتر دیگر
        /// </summary>
        public void CopyFrom(SanadFilterViewModel source)
        {
            // Only criteria are copied. AllAccounts and CurrentFinancialYear stay as they are, and
            // the Hesab objects are shared by reference with the source.
            StartDateUnixMs = source.StartDateUnixMs;
            EndDateUnixMs = source.EndDateUnixMs;
            FromMablaghBedehkar = source.FromMablaghBedehkar;
            ToMablaghBedehkar = source.ToMablaghBedehkar;
            FromMablaghBestankar = source.FromMablaghBestankar;
            ToMablaghBestankar = source.ToMablaghBestankar;
            BedehkarHesab = source.BedehkarHesab;
            BestankarHesab = source.BestankarHesab;
            ShomareSanad = source.ShomareSanad;
            SharhSanad = source.SharhSanad;
            FromRowMablaghBedehkar = source.FromRowMablaghBedehkar;
            ToRowMablaghBedehkar = source.ToRowMablaghBedehkar;
            FromRowMablaghBestankar = source.FromRowMablaghBestankar;
            ToRowMablaghBestankar = source.ToRowMablaghBestankar;
        }
        /// <summary>
        /// Each set criterion adds a Where clause, and the clauses combine with AND. If
        /// HasAnyFilter is false, the query comes back untouched.
        /// </summary>
        public IQueryable<Sanad> ApplySandFilter( IQueryable<Sanad> sanadHaQuery  )
        {
            // The lambdas capture this instance. Which clauses get added is decided now, but the
            // values inside them are read when the query is enumerated.
            var vm = this;

            // Once any filter is active, both date bounds are applied even when they equal the
            // year's defaults. For example, setting only ShomareSanad also limits results to the
            // current year's dates.
            if (vm.HasAnyFilter)
            {
                // فیلتر تاریخ
                if (vm.StartDateUnixMs.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.TarikhSanadUnix >= vm.StartDateUnixMs.Value);

                // Both date bounds are inclusive, and they compare TarikhSanadUnix with the stored
                // values.
                if (vm.EndDateUnixMs.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.TarikhSanadUnix <= vm.EndDateUnixMs.Value);

                #region فیلترهای جمع ردیف‌های سند

                // فیلتر جمع مبالغ بدهکار و بستانکار
                if (vm.FromMablaghBedehkar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Sum(i => i.MablaghBedehkar) >= vm.FromMablaghBedehkar.Value);

                // These filters act on the total of the voucher's rows, not on any single row.
                // Rows with MablaghBedehkar 100 and 250 total 350, which passes a From of 300 but
                // fails a To of 300.
                if (vm.ToMablaghBedehkar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Sum(i => i.MablaghBedehkar) <= vm.ToMablaghBedehkar.Value);

                // The credit-side total is bounded the same way, using MablaghBestankar over all
                // rows.
                if (vm.FromMablaghBestankar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Sum(i => i.MablaghBestankar) >= vm.FromMablaghBestankar.Value);

                if (vm.ToMablaghBestankar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Sum(i => i.MablaghBestankar) <= vm.ToMablaghBestankar.Value);

                #endregion

                // فیلتر ردیف مبلغ بدهکار
                if (vm.FromRowMablaghBedehkar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Count(i => i.MablaghBedehkar > 0) >= vm.FromRowMablaghBedehkar.Value);

                // A voucher passes this clause only if it has at least one row with a positive
                // debit amount. The number of such rows is not compared with ToRowMablaghBedehkar
                // here.
                if (vm.ToRowMablaghBedehkar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Any(i => i.MablaghBedehkar > 0) && 1 <= vm.ToRowMablaghBedehkar.Value);

                // Counts rows whose MablaghBestankar is positive. Rows of 40, 0 and 60 give 2,
                // which meets a From of 2; zero-amount rows are never counted.
                if (vm.FromRowMablaghBestankar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Count(i => i.MablaghBestankar > 0) >= vm.FromRowMablaghBestankar.Value);

                // A voucher passes this clause only if it has at least one row with a positive
                // credit amount. The number of such rows is not compared with
                // ToRowMablaghBestankar here.
                if (vm.ToRowMablaghBestankar.HasValue)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems.Any(i => i.MablaghBestankar > 0) && 1 <= vm.ToRowMablaghBestankar.Value);

                // فیلتر شماره سند
                if (!string.IsNullOrWhiteSpace(vm.ShomareSanad))
                    sanadHaQuery = sanadHaQuery.Where(s => s.ShomareSanad.Contains(vm.ShomareSanad));

                // فیلتر شرح سند
                if (!string.IsNullOrWhiteSpace(vm.SharhSanad))
                    sanadHaQuery = sanadHaQuery.Where(s => s.SharhSanad.Contains(vm.SharhSanad));

                // فیلتر حساب بدهکار
                if (vm.BedehkarHesab != null)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems
                        .Any(i => i.HesabId == vm.BedehkarHesab.Id && i.MablaghBedehkar > 0));

                // فیلتر حساب بستانکار
                if (vm.BestankarHesab != null)
                    sanadHaQuery = sanadHaQuery.Where(s => s.SanadItems
                        .Any(i => i.HesabId == vm.BestankarHesab.Id && i.MablaghBestankar > 0));
            }

            // The query is returned unexecuted, so the caller can still add ordering, paging or
            // further clauses before running it.
            return sanadHaQuery;
        }
        #endregion
    }
}
