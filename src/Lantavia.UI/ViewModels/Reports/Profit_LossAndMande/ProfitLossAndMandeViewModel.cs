/*
 * Backs the screen that launches the profit-and-loss and the Mande Nameh reports for the active
 * company and financial year. InitializeAsync has to run before either command. It loads the
 * company and financial-year records by the ids held in the application state service, subscribes
 * to that service's change notifications, and copies the year's bounds into the date properties.
 * Each command hands company, year, closing-sanad flag and date range to a report view model,
 * waits for it to initialize, and then opens a non-modal window owned by the main window.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.General;
using Lantavia.UI.Helper;
using Lantavia.UI.Views.Reports.Profit_LossAndMande;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.Core.Enums;


namespace Lantavia.UI.ViewModels.Reports.Profit_LossAndMande
{
    public class ProfitLossAndMandeViewModel : NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IServiceProvider _serviceProvider;
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        private long _startDate;
        private long _endDate;

        public ObservableCollection<Hesab> AllAccounts { get; set; } = null!;
        public ObservableCollection<Hesab> FilteredAccounts { get; set; } = null!;

        public ObservableCollection<KeyValueDisplayOption> LevelOptions { get; set; } = null!;

        private FinancialYear? _currentFinancialYear;
        private MyCompany? _currentCompany;
        private bool _isComboBoxOpen;

        /// <summary>
        /// Starts as true, so both reports include the closing sanad unless the user clears it. The
        /// trial balance screen's flag starts as false instead.
        /// </summary>
        private bool _includeClosingSanad = true; 

        /// <summary>
        /// An instance built this way has its commands, but every service field is null, so
        /// InitializeAsync and the command handlers cannot work on it.
        /// </summary>
        public ProfitLossAndMandeViewModel() => SetCommands();


        public ProfitLossAndMandeViewModel(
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
        public long StartDateUnixMs
        {
            get => _startDate;
            // Raises PropertyChanged on every assignment, even an unchanged value.
            // IncludeClosingSanad, by contrast, returns early on an equal value.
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

        public bool IsComboBoxOpen
        {
            get => _isComboBoxOpen;
            set => SetProperty(ref _isComboBoxOpen, value);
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
        /// Called from both constructors, so the command properties never stay at their null!
        /// placeholders.
        /// </summary>
        private void SetCommands()
        {
            ShowProfitAndLossCommand = new RelayCommand(ShowProfitAndLoss);
            ShowMandeNamehCommand = new RelayCommand(ShowMandeNameh);
        }

        public ICommand ShowProfitAndLossCommand { get; private set; } = null!;
        public ICommand ShowMandeNamehCommand { get; private set; } = null!;

        /// <summary>
        /// The order is required: SetDateTime reads CurrentFinancialYear, which only the awaited
        /// SetAppStateAsync fills. If that lookup returns null, the null-forgiving access in
        /// SetDateTime throws.
        /// </summary>
        public async Task InitializeAsync()
        {
            await SetAppStateAsync();
            SetDateTime();
        }

        private void SetDateTime()
        {
            // The year's bounds are copied unchanged, so a year with StartDateUnix X and
            // EndDateUnix Y gives a default range of exactly X to Y until the user edits the
            // dates.
            StartDateUnixMs = CurrentFinancialYear!.StartDateUnix;
            EndDateUnixMs = CurrentFinancialYear.EndDateUnix;
        }

        private async Task SetAppStateAsync()
        {
            CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId);
            CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);

            // Removing before adding keeps a single handler attached when InitializeAsync runs
            // more than once, so one state change triggers one reload, not several.
            _appState.PropertyChanged -= AppState_PropertyChanged;
            _appState.PropertyChanged += AppState_PropertyChanged;
        }

        private async void ShowProfitAndLoss()
        {
            // The report view model gets this screen's company, year, flag and dates before its
            // InitializeAsync is awaited. The window is created only after that load finishes.
            var viewmodel = _serviceProvider.GetRequiredService<ShowProfitAndLossViewModel>();

            // انتقال اطلاعات از ViewModel اصلی
            viewmodel.CurrentCompany = CurrentCompany;
            viewmodel.CurrentFinancialYear = CurrentFinancialYear;
            viewmodel.IncludeClosingSanad = IncludeClosingSanad;

            await viewmodel.InitializeAsync(StartDateUnixMs, EndDateUnixMs);

            var window = new ShowProfitAndLossWindow
            {
                DataContext = viewmodel,
                Owner = Application.Current.MainWindow
            };

            WindowSizeHelper.CenterWindowOnOwner(window);

            // Show instead of ShowDialog, so this screen stays usable and several report windows
            // can be open at the same time.
            window.Show(); 
        }

        private async void ShowMandeNameh()
        {
            // Unlike ShowProfitAndLoss, this resolves the view model through the static
            // AppBootstrapper.ServiceProvider, not the injected provider.
            var viewModel = AppBootstrapper.ServiceProvider.GetRequiredService<MandeNamehViewModel>();

            // انتقال اطلاعات از ViewModel اصلی
            viewModel.CurrentCompany = CurrentCompany;
            viewModel.CurrentFinancialYear = CurrentFinancialYear;
            viewModel.IncludeClosingSanad = IncludeClosingSanad;
            
            await viewModel.InitializeAsync(StartDateUnixMs, EndDateUnixMs);

            var window = new MandeNamehWindow
            {
                DataContext = viewModel
            };

            // تنظیمات پنجره
            window.Owner = Application.Current.MainWindow;
            window.Title = "مانده‌نامه حساب‌ها";

            WindowSizeHelper.CenterWindowOnOwner(window);

            window.Show();
        }

        /// <summary>
        /// Only the record whose id changed is reloaded, and the dates are not recomputed:
        /// StartDateUnixMs and EndDateUnixMs keep the earlier year's bounds until InitializeAsync
        /// runs again. An exception from either lookup is caught and shown in a message box, so it
        /// does not leave this async void handler.
        /// </summary>
        private async void AppState_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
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
