/*
 * Backs the trial balance launcher: it holds the account-level choice, the date range and the
 * closing-sanad flag for the active company and financial year, and opens 2-, 4- or 6-column trial
 * balance windows. InitializeAsync loads the company and year by the ids in the application state
 * service, subscribes to that service's change notifications, and sets the dates to the year's
 * bounds. The column commands depend on it having run first. All three commands build the same
 * ShowTrialBalance6ColumnsViewModel type and differ only in the CallFromWhich tag they set and the
 * window they open.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.General;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Views.Reports.TrialBalance;
using Lantavia.Core.Enums;

namespace Lantavia.UI.ViewModels.Reports.TrialBalance
{
    public class TrialBalanceViewModel : NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IServiceProvider _serviceProvider;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        private long _startDate;
        private long _endDate;

        private KeyValueDisplayOption? _selectedLevel;

        /// <summary>
        /// A fixed list of four options. Key is the value that LevelFilter hands to the report, and
        /// Display is the caption for the UI.
        /// </summary>
        public ObservableCollection<KeyValueDisplayOption> LevelOptions { get; } = new()
        {
            new KeyValueDisplayOption { Key = "Kol", Display = "کل" },
            new KeyValueDisplayOption { Key = "Moein", Display = "معین" },
            new KeyValueDisplayOption { Key = "Tafsili", Display = "تفصیلی" },
            new KeyValueDisplayOption { Key = "All", Display = "همه" }
        };

        private FinancialYear _currentFinancialYear;
        private MyCompany _currentCompany;
        /// <summary>
        /// Defaults to false, the opposite of the profit-and-loss screen's flag.
        /// </summary>
        private bool _includeClosingSanad;

        /// <summary>
        /// An instance built this way has its commands, but the services are null, so
        /// InitializeAsync and the column commands cannot work on it.
        /// </summary>
        public TrialBalanceViewModel() => SetCommands();

        public TrialBalanceViewModel(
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
            SetCommands();
        }

        public ICommand? ExportToCsvCommand { get; private set; }
        public ICommand? ExportToExcelCommand { get; private set; }
        public ICommand? Show2ColumnCommand { get; private set; }
        public ICommand? Show4ColumnCommand { get; private set; }
        public ICommand? Show6ColumnCommand { get; private set; }
        public ICommand? Show8ColumnCommand { get; private set; }
        public ICommand? ShowProfitAndLossCommand { get; private set; }

        public long StartDateUnixMs
        {
            get => _startDate;
            // Raises PropertyChanged on every assignment, even an unchanged value. SelectedLevel
            // and IncludeClosingSanad skip equal values.
            set
            {
                _startDate = value;
                OnPropertyChanged(nameof(StartDateUnixMs));
            }
        }

        public long EndDateUnixMs
        {
            get => _endDate;
            set
            {
                _endDate = value;
                OnPropertyChanged(nameof(EndDateUnixMs));
            }
        }

        public KeyValueDisplayOption? SelectedLevel
        {
            get => _selectedLevel;
            set
            {
                // The early return means that selecting the same option again neither notifies nor
                // repeats the warning.
                if (_selectedLevel == value) return;
                _selectedLevel = value;
                OnPropertyChanged(nameof(SelectedLevel));

                // The warning appears after the new level is already stored and notified. Its
                // result is ignored, so the Tafsili selection stays whatever the user answers.
                if(_selectedLevel?.Key == "Tafsili")
                {
                    CustomMessageBox.ShowDialog("توجه!\n\n" +
                    "در صورتی که اسناد شما روی حساب‌های معین ثبت شده باشند و تراز را فقط برای سطح تفصیلی بگیرید، ممکن است تراز نهایی کامل نباشد.\n\n" +
                    "پیشنهاد می‌شود برای اطمینان از صحت تراز، سطح «همه» را انتخاب کنید.", "هشدار", "W");
                }
            }
        }
        /// <summary>
        /// Falls back to "All" when nothing is selected. For example, a null SelectedLevel gives
        /// "All" and the Moein option gives "Moein", so a report opened before any choice covers
        /// every level.
        /// </summary>
        public string LevelFilter =>
    SelectedLevel?.Key ?? "All";

        public FinancialYear? CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }

        public MyCompany? CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }


        public bool IncludeClosingSanad
        {
            get => _includeClosingSanad;
            set
            {
                if (_includeClosingSanad == value)
                    return;

                _includeClosingSanad = value;
                OnPropertyChanged(nameof(IncludeClosingSanad));
            }
        }


        /// <summary>
        /// Called from both constructors, so the 2-, 4- and 6-column commands exist before anything
        /// binds to them.
        /// </summary>
        private void SetCommands()
        {
            Show2ColumnCommand = new RelayCommand(Show2Column);
            Show4ColumnCommand = new RelayCommand(Show4Column);
            Show6ColumnCommand = new RelayCommand(Show6Column);
        }

        // ---------------- INIT ----------------

        public async Task InitializeAsync()
        {
            // The order is required: SetDateTime reads CurrentFinancialYear, which only the
            // awaited SetAppStateAsync fills.
            await SetAppStateAsync();
            SetDateTime();
        }

        private void SetDateTime()
        {
            // If the financial-year lookup returned null, this null-forgiving access throws a
            // NullReferenceException.
            StartDateUnixMs = CurrentFinancialYear!.StartDateUnix;
            EndDateUnixMs = CurrentFinancialYear.EndDateUnix;
        }

        private async Task SetAppStateAsync()
        {
            CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId);
            CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);

            // Removing before adding keeps a single handler attached when InitializeAsync runs
            // more than once, so one state change causes one reload.
            _appState.PropertyChanged -= AppState_PropertyChanged;
            _appState.PropertyChanged += AppState_PropertyChanged;
        }

        // ---------------- COMMANDS ----------------

        private async void Show2Column()
        {
            // The view model gets this screen's company, year and flag before its InitializeAsync
            // is awaited with the current LevelFilter and dates. The window opens only after that
            // load.
            var viewmodel = _serviceProvider.GetRequiredService<ShowTrialBalance6ColumnsViewModel>();

            // انتقال اطلاعات از ViewModel اصلی
            viewmodel.CurrentCompany = CurrentCompany;
            viewmodel.CurrentFinancialYear = CurrentFinancialYear;
            viewmodel.IncludeClosingSanad = IncludeClosingSanad;
            // This tag sets the 2-column call apart from the 4-column one, which sets "4Col", and
            // from the 6-column one, which sets no tag.
            viewmodel.CallFromWhich = "2Col";

            await viewmodel.InitializeAsync(LevelFilter, StartDateUnixMs, EndDateUnixMs);

            // Of the three windows, only this one also turns off its taskbar entry and sets
            // Topmost to false explicitly.
            var window = new ShowTrialBalance2ColumnsWindow   // ویندوز جدید 2 ستونی
            {
                DataContext = viewmodel,
                Owner = System.Windows.Application.Current.MainWindow,
                ShowInTaskbar = false,
                Topmost = false
            };

            WindowSizeHelper.CenterWindowOnOwner(window);

            // Show instead of ShowDialog, so the launcher stays usable while the report window is
            // open.
            window.Show();
        }
        private async void Show4Column()
        {
            var viewmodel = _serviceProvider.GetRequiredService<ShowTrialBalance6ColumnsViewModel>();

            // انتقال اطلاعات از ViewModel اصلی
            viewmodel.CurrentCompany = CurrentCompany;
            viewmodel.CurrentFinancialYear = CurrentFinancialYear;
            viewmodel.IncludeClosingSanad = IncludeClosingSanad;

            viewmodel.CallFromWhich = "4Col";

            await viewmodel.InitializeAsync(LevelFilter, StartDateUnixMs, EndDateUnixMs);

            var window = new ShowTrialBalance4ColumnsWindow   // ویندوز جدید 4 ستونی
            {
                DataContext = viewmodel,
                Owner = System.Windows.Application.Current.MainWindow
            };

            WindowSizeHelper.CenterWindowOnOwner(window);

            window.Show();
        }

        /// <summary>
        /// No CallFromWhich is assigned here, so the view model keeps whatever value the resolved
        /// instance already holds.
        /// </summary>
        private async void Show6Column()
        {
            var viewmodel = _serviceProvider.GetRequiredService<ShowTrialBalance6ColumnsViewModel>();

            // انتقال اطلاعات از ViewModel اصلی
            viewmodel.CurrentCompany = CurrentCompany;
            viewmodel.CurrentFinancialYear = CurrentFinancialYear;
            viewmodel.IncludeClosingSanad = IncludeClosingSanad;
            
            await viewmodel.InitializeAsync(LevelFilter, StartDateUnixMs, EndDateUnixMs);

            var window = new ShowTrialBalance6ColumnsWindow   // ویندوز جدید 6 ستونی
            {
                DataContext = viewmodel,
                Owner = System.Windows.Application.Current.MainWindow
            };

            WindowSizeHelper.CenterWindowOnOwner(window);

            window.Show();
        }

        // ---------------- EVENTS ----------------

        private async void AppState_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only the record whose id changed is reloaded; the date range and the selected level
            // are left as they are. A failing lookup is caught and shown in an error message box
            // instead of leaving this async void handler.
            try
            {
                if (e.PropertyName == nameof(IApplicationStateService.CurrentCompanyId))
                {
                    CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId); 
                
                }

                if (e.PropertyName == nameof(IApplicationStateService.CurrentFinancialYearId))
                {
                    CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }


    }
}
