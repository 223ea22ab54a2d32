/*
 * Backs an accounts report screen: it loads the Hesab rows of the current company and financial
 * year, narrows them by account level, and opens ledger report windows. InitializeAsync must run
 * first, because it fetches the company and year, sets the date range from the year, subscribes to
 * app-state changes and then loads and filters the accounts. A modal dialog backed by
 * LedgerFilterViewModel can build a LedgerReportFilter that is stored and reused by ShowGardesh.
 * ShowGardesh overwrites the filter's account and dates on every call, then opens a non-modal
 * report window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.General;
using Lantavia.UI.Helper;
using Lantavia.UI.Views.Reports.Accounts;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.Reports.Accounts
{
    public class AccountsReportViewModel : Helper.NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IServiceProvider _serviceProvider;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        /// <summary>
        /// منبع کامل حساب‌های از دیتابیس
        /// </summary>
        private List<Hesab> _allAccountsSource;

        /// <summary>
        /// ApplyFilters compares these keys with Hesab.Level.ToString(), so each key must match a
        /// level name, except "All", which turns filtering off. Only the DI constructor fills this
        /// collection, and no option starts selected.
        /// </summary>
        public ObservableCollection<KeyValueDisplayOption> LevelOptions { get; set; }

        private long _startDate;
        /// <summary>
        /// Set from the financial year bounds in SetDateTime and copied into every ledger filter;
        /// the setter raises a change notice even when the value is the same.
        /// </summary>
        public long StartDateUnixMs { get => _startDate; set { _startDate = value; OnPropertyChanged(nameof(StartDateUnixMs)); } }

        private long _endDate;
        public long EndDateUnixMs { get => _endDate; set { _endDate = value; OnPropertyChanged(nameof(EndDateUnixMs)); } }

        private Hesab _selectedAccount;
        /// <summary>
        /// ShowGardesh refuses to run while this is null and always uses it as the report's main
        /// account.
        /// </summary>
        public Hesab SelectedAccount
        {
            get => _selectedAccount;
            set { if (_selectedAccount != value) { _selectedAccount = value; OnPropertyChanged(nameof(SelectedAccount)); } }
        }

        private KeyValueDisplayOption _selectedLevel;
        public KeyValueDisplayOption SelectedLevel
        {
            get => _selectedLevel;
            set
            {
                if (_selectedLevel != value)
                {
                    _selectedLevel = value;
                    OnPropertyChanged(nameof(SelectedLevel));
                    // Re-filtering here makes the account list follow the level choice at once;
                    // choosing the option that is already selected does nothing.
                    ApplyFilters();
                }
            }
        }

        /// <summary>
        /// Falls back to "All" when no level is chosen, which matches the unfiltered case in
        /// ApplyFilters.
        /// </summary>
        public string LevelFilter => SelectedLevel?.Key ?? "All";

        private FinancialYear _currentFinancialYear;
        public FinancialYear CurrentFinancialYear { get => _currentFinancialYear; set => SetProperty(ref _currentFinancialYear, value); }

        private MyCompany _currentCompany;
        public MyCompany CurrentCompany { get => _currentCompany; set => SetProperty(ref _currentCompany, value); }

        private IEnumerable<Hesab> _allAccounts;
        /// <summary>
        /// Holds the filtered list that is shown in the view and handed to the filter dialog;
        /// ApplyFilters replaces it with a new list each time it runs.
        /// </summary>
        public IEnumerable<Hesab> AllAccounts { get => _allAccounts; set { _allAccounts = value; OnPropertyChanged(nameof(AllAccounts)); } }

        #region Commands

        public ICommand ShowGardeshCommand { get; private set; }
        public ICommand ShowMandeNamehCommand { get; private set; }
        public ICommand ShowLedgerFilterCommand { get; private set; }

        private void SetCommands()
        {
            ShowGardeshCommand = new RelayCommand(ShowGardesh);
            ShowLedgerFilterCommand = new RelayCommand(ShowLedgerFilter);
        }

        #endregion

        /// <summary>
        /// Stays null until the dialog is confirmed or ShowGardesh builds a default filter, and is
        /// reset to null whenever the company or year changes so old ids are not carried over.
        /// </summary>
        private Core.Models.Reports.Filter.LedgerReportFilter ledgerFilter = null;

        #region Constructors

        /// <summary>
        /// Only the commands are set here; the services and _allAccountsSource stay null, so
        /// ApplyFilters returns at once.
        /// </summary>
        public AccountsReportViewModel()
        {
            SetCommands();
        }

        public AccountsReportViewModel(
            IUnitOfWork unitOfWork,
            IServiceProvider serviceProvider,
            IApplicationStateService appState,
            IFinancialYearService financialYearService,
            IMyCompanyService companyService)
        {
            _unitOfWork = unitOfWork;
            _serviceProvider = serviceProvider;
            _appState = appState;
            _financialYearService = financialYearService;
            _companyService = companyService;
            _allAccountsSource = new List<Hesab>();

            LevelOptions = new ObservableCollection<KeyValueDisplayOption>
            {
                new KeyValueDisplayOption { Key = "Kol", Display = "کل" },
                new KeyValueDisplayOption { Key = "Moein", Display = "معین" },
                new KeyValueDisplayOption { Key = "Tafsili", Display = "تفصیلی" },
                new KeyValueDisplayOption { Key = "All", Display = "همه" }
            };

            SetCommands();
        }

        #endregion

        #region Init

        /// <summary>
        /// The order matters: SetDateTime reads CurrentFinancialYear, which SetAppStateAsync loads,
        /// and the account query uses the app-state ids.
        /// </summary>
        public async Task InitializeAsync()
        {
            await SetAppStateAsync();
            SetDateTime();
            await LoadAllAccountsAsync();
        }

        private void SetDateTime()
        {
            StartDateUnixMs = CurrentFinancialYear.StartDateUnix;
            EndDateUnixMs = CurrentFinancialYear.EndDateUnix;
        }

        private async Task SetAppStateAsync()
        {
            CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, false);
            CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, false);

            // Detaching before attaching keeps a second InitializeAsync call from adding the
            // handler twice, which would reload the data twice for each change.
            _appState.PropertyChanged -= AppState_PropertyChanged;
            _appState.PropertyChanged += AppState_PropertyChanged;
        }

        private async Task LoadAllAccountsAsync()
        {
            // Filters by the ids held in app state, not by the loaded CurrentCompany or
            // CurrentFinancialYear objects.
            var dataFromDb = await _unitOfWork.Hesabs.Query(false)
                .Where(h => h.CompanyId == _appState.CurrentCompanyId && h.FinancialYearId == _appState.CurrentFinancialYearId)
                .ToListAsync();

            // The same list instance is cleared and refilled, and ApplyFilters then applies the
            // current level choice to the new data.
            _allAccountsSource.Clear();
            foreach (var item in dataFromDb) _allAccountsSource.Add(item);

            ApplyFilters();
        }

        #endregion

        #region Filtering

        private void ApplyFilters()
        {
            // Guards the parameterless-constructor case, where the source list never exists.
            if (_allAccountsSource == null) return;
            var filteredAccounts = _allAccountsSource.AsEnumerable();

            if (SelectedLevel != null && !string.IsNullOrEmpty(SelectedLevel.Key))
            {
                string levelKey = SelectedLevel.Key;

                // Prefix matching lets every level whose name starts with "Tafsili" pass under one
                // option; "Kol" and "Moein" need a full case-insensitive match, while "All" or an
                // empty key leaves the list unfiltered.
                if (levelKey.StartsWith("Tafsili", StringComparison.OrdinalIgnoreCase))
                {
                    filteredAccounts = filteredAccounts
                        .Where(h => h.Level.ToString().StartsWith("Tafsili", StringComparison.OrdinalIgnoreCase));
                }
                else if (!levelKey.Equals("All", StringComparison.OrdinalIgnoreCase))
                {
                    filteredAccounts = filteredAccounts
                        .Where(h => string.Equals(h.Level.ToString(), levelKey, StringComparison.OrdinalIgnoreCase));
                }
            }

            // Copying to a list gives the view a snapshot, so later changes to the source only
            // show up after ApplyFilters runs again.
            AllAccounts = filteredAccounts.ToList();
        }

        #endregion

        /// <summary>
        /// Opens the filter dialog modally; GetValueOrDefault treats a null result like a cancel,
        /// and a cancel leaves the earlier ledgerFilter as it was.
        /// </summary>
        private void ShowLedgerFilter()
        {
            var filterVm = new LedgerFilterViewModel(AllAccounts);
            var window = new LedgerFilterWindow
            {
                DataContext = filterVm,
                Owner = Application.Current.MainWindow,
                Title = "فیلتر گردش حساب"
            };

            if (!window.ShowDialog().GetValueOrDefault()) return;

            // The dates come from this screen, not from the dialog, and ShowGardesh later replaces
            // MainAccount with SelectedAccount.
            ledgerFilter = filterVm.ToFilter(
                CurrentCompany.Id,
                CurrentFinancialYear.Id,
                StartDateUnixMs,
                EndDateUnixMs
            );
        }

        private async void ShowGardesh()
        {
            if (SelectedAccount == null)
            {
                MessageBox.Show("لطفاً ابتدا یک حساب را انتخاب کنید.", "هشدار", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The report view model is resolved from AppBootstrapper.ServiceProvider, not from the
            // injected _serviceProvider.
            var viewModel = AppBootstrapper.ServiceProvider.GetRequiredService<ShowAccountReportViewModel>();  
            viewModel.CurrentCompany = CurrentCompany;
            viewModel.CurrentFinancialYear = CurrentFinancialYear;

            var window = new ShowAccountReportWindow { DataContext = viewModel };

            if (ledgerFilter == null)
            {
                // With no dialog filter, this default carries only company, year, account and
                // dates; it is kept in the field and reused on later calls.
                ledgerFilter = new Core.Models.Reports.Filter.LedgerReportFilter
                {
                    CompanyId = CurrentCompany.Id,
                    FinancialYearId = CurrentFinancialYear.Id,
                    MainAccount = SelectedAccount,
                    FromDateUnix = StartDateUnixMs,
                    ToDateUnix = EndDateUnixMs
                };
            }


            // Reassigned on every call, so a stored filter always targets the currently selected
            // account and date range, while its other criteria stay as they were.
            ledgerFilter.MainAccount = SelectedAccount;
            ledgerFilter.FromDateUnix = StartDateUnixMs;
            ledgerFilter.ToDateUnix = EndDateUnixMs;
            // Awaiting before Show means the window opens with its data already loaded.
            await viewModel.InitializeAsync(ledgerFilter);
            window.Owner = Application.Current.MainWindow;
            window.Title = "گزارش گردش حساب - " + SelectedAccount.Title + "- " + SelectedAccount.Code;
            WindowSizeHelper.CenterWindowOnOwner(window);

            // The window is shown non-modally, so several ledger windows can be open at once.
            window.Show();
        }

        /// <summary>
        /// A company change keeps the current dates, while a year change resets them to the new
        /// year's bounds; both drop ledgerFilter and reload the accounts. Because the handler is
        /// async void, the try/catch is what lets load errors reach the user as a message box.
        /// </summary>
        private async void AppState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(_appState.CurrentCompanyId):
                        CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, false);
                        ledgerFilter = null;
                        await LoadAllAccountsAsync();
                        break;
                    case nameof(_appState.CurrentFinancialYearId):
                        CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, false);
                        ledgerFilter = null;
                        SetDateTime();
                        await LoadAllAccountsAsync();
                        break;
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }
    }

    /// <summary>
    /// Holds the choices made in the ledger filter dialog and turns them into a LedgerReportFilter
    /// through ToFilter.
    /// </summary>
    public class LedgerFilterViewModel : ViewModelBase
    {

        IEnumerable<Hesab> ListOfAllAccountsFromDatabase;

        public event Action<LedgerFilterViewModel> FilterApplied;
        public event EventHandler<bool> RequestClose;

        public LedgerFilterViewModel() { }
        /// <summary>
        /// فیلتر کردن فقط سند های تایید شده بازیابی می شود اگر تیک آن فعال باشد اگر می خواهید اسناد تعیین شده
        /// و همینظور تایید شده را بازیابی کنید باید این گزینه خنثی شودو سایر گزینه ها استفاده شوند
        /// </summary>
        public LedgerFilterViewModel(IEnumerable<Hesab> allAccounts)
        {
            // A null input becomes an empty list for the combo boxes, while
            // ListOfAllAccountsFromDatabase keeps the raw value, which may be null.
            AllAccounts = allAccounts ?? new List<Hesab>();

            ListOfAllAccountsFromDatabase = allAccounts;

            ApplyFilterCommand = new RelayCommand(ApplyFilter);
            ResetFilterCommand = new RelayCommand(ResetFilter);
        }

        public ICommand ApplyFilterCommand { get; }
        public ICommand ResetFilterCommand { get; }

        // حساب اصلی اجباری
        public Hesab SelectedMainAccount { get; set; }
        /// <summary>
        /// A null value in these selections means no constraint on that criterion.
        /// </summary>
        public Hesab SelectedOppositeAccount { get; set; }
        public VaziatSanadEnum? SelectedSanadStatus { get; set; }
        public NoeSanadEnum? SelectedSanadType { get; set; }
        //  فقط اسناد تایید شده بازیابی می شوند در صورت فعال بودن این پارامتر فقط این اسناد نمایش داده می شوند
        public bool? OnlyApproved { get; set; }
        public string AmountFromText { get; set; }
        public string AmountToText { get; set; }

        // برای نمایش در کامبوباکس‌ها
        public IEnumerable<Hesab> AllAccounts { get; }

        /// <summary>
        /// وضعیت‌های سند برای نمایش به کاربر (حذف «همه» = 0)
        /// </summary>
        public IEnumerable<VaziatSanadEnum> SanadStatuses =>
            ((VaziatSanadEnum[])Enum.GetValues(typeof(VaziatSanadEnum)))
            .Where(x => x != VaziatSanadEnum.None);

        /// <summary>
        /// انواع سند برای نمایش به کاربر (حذف «انتخاب نشده» = 0)
        /// </summary>
        public IEnumerable<NoeSanadEnum> SanadTypes =>
            ((NoeSanadEnum[])Enum.GetValues(typeof(NoeSanadEnum)))
            .Where(x => x != NoeSanadEnum.None);

        // تبدیل متن به عدد
        public decimal? AmountFrom =>
            string.IsNullOrEmpty(AmountFromText) ? (decimal?)null
            : decimal.TryParse(AmountFromText.Replace(",", ""), out var val) ? val : (decimal?)null;

        /// <summary>
        /// Works like AmountFrom: commas are removed before parsing, so "1,250,000" gives 1250000,
        /// and text that does not parse gives null, which sets no bound and shows no error.
        /// </summary>
        public decimal? AmountTo =>
            string.IsNullOrEmpty(AmountToText) ? (decimal?)null
            : decimal.TryParse(AmountToText.Replace(",", ""), out var val) ? val : (decimal?)null;

        /// <summary>
        /// آیا فیلتر اعمال شده است؟
        /// </summary>
        public bool IsApplied { get; private set; }


        private Hesab _selectedAccount;
        public Hesab SelectedAccount
        {
            get => _selectedAccount;
            set
            {
                SetProperty(ref _selectedAccount, value);
            }
        }

        private void ApplyFilter()
        {
            // Subscribers to FilterApplied are notified before the close request is raised with
            // true.
            IsApplied = true; // ✅ فیلتر فعال اعمال شده

            FilterApplied?.Invoke(this);
            RequestClose?.Invoke(this, true);

        }


        /// <summary>
        /// SelectedMainAccount and IsApplied are left unchanged. These are auto-properties that
        /// raise no change notices themselves, so the empty property name tells bindings that every
        /// property has changed.
        /// </summary>
        private void ResetFilter()
        {
            SelectedOppositeAccount = null;
            SelectedSanadStatus = null;
            SelectedSanadType = null;
            OnlyApproved = null;
            AmountFromText = null;
            AmountToText = null;
            OnPropertyChanged(string.Empty);
        }


        /// <summary>
        /// تبدیل ViewModel به Filter اصلی
        /// </summary>
        public Core.Models.Reports.Filter.LedgerReportFilter ToFilter(int companyId, int financialYearId, long fromUnix, long toUnix)
        {
            // When OnlyApproved is true, the status is forced to Nahaee and the chosen status is
            // ignored; false or null keeps SelectedSanadStatus. OppositeAccountId is null when no
            // opposite account is chosen, and AllowMixedMahiyat is always false here.
            return new Core.Models.Reports.Filter.LedgerReportFilter
            {
                CompanyId = companyId,
                FinancialYearId = financialYearId,

                MainAccount = SelectedMainAccount,
                OppositeAccountId = SelectedOppositeAccount?.Id,

                FromDateUnix = fromUnix,
                ToDateUnix = toUnix,

                SanadStatus = OnlyApproved == true ? VaziatSanadEnum.Nahaee : SelectedSanadStatus,
                SanadType = SelectedSanadType,

                AmountFrom = AmountFrom,
                AmountTo = AmountTo,

                AllowMixedMahiyat = false
            };
        }
    }
}
