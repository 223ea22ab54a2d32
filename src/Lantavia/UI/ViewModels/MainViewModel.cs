/*
 * Acts as the main window's navigation hub: each bound command swaps the UserControl exposed
 * through Content, and most pages are reached only after the company and financial year gates
 * pass. Those gates read ids from the shared application state service, ask the state checker
 * whether records exist, and open choice dialogs when an id is still unset. Every write to those
 * ids raises the service's PropertyChanged, which AppState_PropertyChanged turns into a reload of
 * CurrentCompany or CurrentFinancialYear. The constructor builds the commands, subscribes to the
 * state, and shows the dashboard, and the caller must then await InitializeAsync to load the
 * default company and year.
 */
using Lantavia.Business.Checkers;
using Lantavia.Business.Services;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Views.Accounts;
using Lantavia.UI.Views.Backup;
using Lantavia.UI.Views.FinancialYears;
using Lantavia.UI.Views.Helper;
using Lantavia.UI.Views.Help;
using Lantavia.UI.Views.InputOutput;
using Lantavia.UI.Views.MainWindow;
using Lantavia.UI.Views.MyCompanies;
using Lantavia.UI.Views.Registery;
using Lantavia.UI.Views.Reports;
using Lantavia.UI.Views.Reports.Accounts;
using Lantavia.UI.Views.Reports.Profit_LossAndMande;
using Lantavia.UI.Views.Reports.TrialBalance;
using Lantavia.UI.Views.SanadHa;
using Lantavia.UI.Views.SanadSourceSystem;
using Lantavia.UI.Views.Setting;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lantavia.Core.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace Lantavia.UI.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for Content, holding the page currently shown in the main window's content
        /// area.
        /// </summary>
        private UserControl _content;
        /// <summary>
        /// Shared state: CurrentCompanyId and CurrentFinancialYearId. The gating methods treat a
        /// value of zero or less as nothing chosen yet.
        /// </summary>
        private readonly IApplicationStateService _appState;
        private readonly ApplicationStateChecker _stateChecker;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Builds the commands only and leaves every service field null, so on an instance made
        /// this way only commands that touch no service, such as LoadDashboard, can run.
        /// </summary>
        public MainViewModel() { SetCommandInit(); }
        /// <summary>
        /// The order matters: the commands exist before the view binds to them, the state handler
        /// is attached before InitializeAsync writes any id, and the dashboard is the first page
        /// shown.
        /// </summary>
        public MainViewModel(
            IServiceProvider serviceProvider,
            IApplicationStateService appState,
            ApplicationStateChecker stateChecker,
            IMyCompanyService companyService,
            IFinancialYearService financialYearService)
        {
            _serviceProvider = serviceProvider;
            _appState = appState;
            _stateChecker = stateChecker;
            _companyService = companyService;
            _financialYearService = financialYearService;
            SetCommandInit();
            AttachAppStateHandler();
            LoadDashboard();
        }
        /// <summary>
        /// Async start-up is kept out of the constructor, so the creator must await this once after
        /// construction for the default company and year to be loaded.
        /// </summary>
        public async Task InitializeAsync()
        {
            await SetAppStateAsync();
        }
        /// <summary>
        /// Loads the default company and then that company's default financial year, writing both
        /// ids into the shared state and the bound properties; each missing record stops the chain
        /// with a guidance message.
        /// </summary>
        private async Task SetAppStateAsync()
        {
            try
            {
                MyCompany company = await _companyService.GetDefaultAsync();
                // With no default company, both bound properties are cleared, but the ids in the
                // shared state are left as they were before the message is shown.
                if (company == null)
                {
                    CurrentCompany = null;
                    CurrentFinancialYear = null;

                    CMessageBox.Show(
                        "شما هنوز هیچ شرکتی و سال مالی در نرم‌افزار تعریف نکرده‌اید.\n" +
                        "لطفاً ابتدا در بخش «شرکت‌های من» یک شرکت ایجاد کنید و سپس در بخش «مدیریت سال‌های مالی»، سال مالی مربوط به آن را تعریف نمایید.",
                        "راهنما",
                        CMessageBoxButton.OK,
                        CMessageBoxIcon.I);

                    return;
                }

                // The company id is written before the financial year lookup. This also fires
                // AppState_PropertyChanged, which reloads CurrentCompany by id alongside the
                // direct assignment on the next line.
                _appState.CurrentCompanyId = company.Id;
                CurrentCompany = company;

                FinancialYear financialYear =
                    await _financialYearService.GetDefaultAsync(company.Id);

                if (financialYear == null)
                {
                    CurrentFinancialYear = null;
                    // Resetting the id to zero makes every later gate treat the year as unchosen
                    // and open the year choice dialog or the year management page.
                    _appState.CurrentFinancialYearId = 0;

                    CMessageBox.Show(
                        "برای شرکت «" + company.Name + "» هنوز سال مالی ثبت نشده است.\n" +
                        "لطفاً در بخش «مدیریت سال‌های مالی» یک سال مالی ایجاد و آن را به‌عنوان پیش‌فرض تنظیم نمایید.",
                        "راهنما",
                        CMessageBoxButton.OK,
                        CMessageBoxIcon.I);

                    return;
                }

                _appState.CurrentFinancialYearId = financialYear.Id;
                CurrentFinancialYear = financialYear;
            }
            catch (Exception ex)
            {
                // A failure in either service lookup lands here, and any state already written
                // stays in place, for example a company id set with the year left unchanged.
                CustomMessageBox.ShowDialog(
                    "خطا در بارگذاری اطلاعات اولیه:\n" + ex.Message,
                    "خطا",
                    CMessageBoxIcon.E);
            }
        }
        /// <summary>
        /// Task-returning methods are wrapped in AsyncRelayCommand and void methods in
        /// RelayCommand. This runs from both constructors, so the command properties are never null
        /// once an instance exists.
        /// </summary>
        private void SetCommandInit()
        {
            CurrentCompanyChoiceCommand = new AsyncRelayCommand(CurrentCompanyChoice);
            CurrentFinancialYearCommand = new AsyncRelayCommand(CurrentFinancialYearGet);

            LoadDashboardCommand = new RelayCommand(LoadDashboard);
            LoadHesabManagementCommand = new AsyncRelayCommand(LoadHesabManagement);
            LoadSabtSanadCommand = new AsyncRelayCommand(LoadSabtSanad);
            LoadSanadHaCommand = new AsyncRelayCommand(LoadSanadHa);
            LoadFinancialYearManagementCommand = new AsyncRelayCommand(LoadFinancialYearManagement);
            LoadMyCompanyManagementCommand = new RelayCommand(LoadMyCompanyManagement);
            LoadAccountTreeCommand = new RelayCommand(LoadAccountTree);

            LoadCustomersCommand = new RelayCommand(LoadCustomers);
            LoadSuppliersCommand = new RelayCommand(LoadSuppliers);

            LoadReportsCommand = new RelayCommand(LoadReports);
            LoadDafaterElectonicCommand = new AsyncRelayCommand(LoadDafaterElectonic);
            LoadRizAsnadMaliCommand = new AsyncRelayCommand(LoadRizAsnadMali);
            LoadTrialBalancesCommand = new AsyncRelayCommand(LoadTrialBalances);
            LoadProfitLossMandeCommand = new AsyncRelayCommand(LoadProfitLossMande);
            LoadAccountsReportCommand = new AsyncRelayCommand(LoadAccountsReport);
           
            LoadInputCommand = new RelayCommand(LoadInput);
            LoadOutputCommand = new RelayCommand(LoadOutput);

            LoadSettingCommand = new AsyncRelayCommand(LoadSetting);
            LoadBackupCommand = new AsyncRelayCommand(LoadBackup);
            LoadRegistryCommand = new RelayCommand(LoadRegistry);

            LoadHelpCommand = new RelayCommand(LoadHelp);
        }

        #region Command

        public ICommand CurrentCompanyChoiceCommand { get; set; }
        public ICommand CurrentFinancialYearCommand { get; set; }

        public ICommand LoadDashboardCommand { get; set; }
        public ICommand LoadSabtSanadCommand { get; set; }
        public ICommand LoadSanadHaCommand { get; set; }
        public ICommand LoadHesabManagementCommand { get; set; }
        public ICommand LoadFinancialYearManagementCommand { get; set; }
        public ICommand LoadMyCompanyManagementCommand { get; set; }
        public ICommand LoadAccountTreeCommand { get; set; }
        public ICommand LoadDafaterElectonicCommand { get; set; }
        public ICommand LoadRizAsnadMaliCommand { get; set; }
        public ICommand LoadReportsCommand { get; set; }

        public ICommand LoadTrialBalancesCommand { get; set; }
        public ICommand LoadProfitLossMandeCommand { get; set; }
        public ICommand LoadAccountsReportCommand { get; set; }

        public ICommand LoadInputCommand { get; set; }
        public ICommand LoadOutputCommand { get; set; }

        public ICommand LoadSettingCommand { get; set; }
        public ICommand LoadBackupCommand { get; set; }
        public ICommand LoadRegistryCommand { get; set; }

        public ICommand LoadHelpCommand { get; set; }

        public ICommand LoadCustomersCommand { get; set; }
        public ICommand LoadSuppliersCommand { get; set; }

        #endregion

        /// <summary>
        /// The reference check skips PropertyChanged when the same instance is assigned again, so
        /// re-selecting a page already shown does not re-render the host.
        /// </summary>
        public UserControl Content
        {
            get => _content;
            set
            {
                if (_content != value)
                {
                    _content = value;
                    OnPropertyChanged(nameof(Content));
                }
            }
        }

        /// <summary>
        /// Bound company shown in the main window. It is filled by SetAppStateAsync and refreshed
        /// whenever the shared company id changes.
        /// </summary>
        private MyCompany _currentCompany;
        public MyCompany CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }

        /// <summary>
        /// Bound financial year, refreshed through AppState_PropertyChanged whenever the shared
        /// year id changes.
        /// </summary>
        private FinancialYear _currentFinancialYear;
        public FinancialYear CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }

        #region Method

        /// <summary>
        /// Lets the user switch the current financial year. If no company exists, it redirects to
        /// company management. If no company is chosen, it asks for one. If the chosen company has
        /// no year, it redirects to year management. Otherwise it always shows the year dialog,
        /// even when a year is already set.
        /// </summary>
        private async Task CurrentFinancialYearGet()
        {
            if (await _stateChecker.EnsureExitAnyCompanyAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<MyCompanyManagementView>();
                return;
            }

            if (_appState.CurrentCompanyId <= 0)
            {
                CurrentCompanyChoiceWindow companywindow = _serviceProvider.GetRequiredService<CurrentCompanyChoiceWindow>();
                // SetLocation returns a Window, so the result is cast back to keep access to
                // InitializeAsync, ShowDialog and SelectedCompany.
                companywindow = (CurrentCompanyChoiceWindow)WindowSizeHelper.SetLocation(companywindow, System.Windows.Application.Current.MainWindow);
                await companywindow.InitializeAsync();
                if (companywindow.ShowDialog() == false)
                {
                    return;
                }
                // Writing the id fires the state handler, which reloads CurrentCompany before the
                // confirmation message below reads its Name.
                _appState.CurrentCompanyId = companywindow.SelectedCompany.Id;
            }

            if (await _stateChecker.EnsureExitAnyFinancialYearAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<FinancialYearManagementView>();
                return;
            }

            CurrentFinancialYearChoiceWindow financialYearwindow = _serviceProvider.GetRequiredService<CurrentFinancialYearChoiceWindow>();
            financialYearwindow = (CurrentFinancialYearChoiceWindow)WindowSizeHelper.SetLocation(financialYearwindow, System.Windows.Application.Current.MainWindow);
            financialYearwindow.TitleText = "انتخاب سال مالی جاری";
            financialYearwindow.SubTitleText = "سال مالی‌ای را انتخاب کنید که اسناد حسابداری، گزارش‌ها و درخت حساب‌ها مربوط به آن است.";
            // Called without a company id, unlike CurrentCompanyChoice, which passes the newly
            // selected company explicitly.
            await financialYearwindow.InitializeAsync();
            if (financialYearwindow.ShowDialog() == true)
            {
                // The dashboard replaces the current page first, so no page built for the previous
                // year stays on screen after the switch.
                Content = new DashboardView();
                _appState.CurrentFinancialYearId = financialYearwindow.SelectedFinancialYear.Id;
                string msg =
                    "سال مالی جاری نرم‌افزار برای شرکت «" + CurrentCompany.Name +
                    "» به «" + financialYearwindow.SelectedFinancialYear.Title +
                    "» تغییر یافت.\nاز این پس کلیه اسناد حسابداری، گزارش‌ها و درخت حساب‌ها بر اساس این سال مالی نمایش و ثبت خواهند شد.";

                CMessageBox.Show(msg, "توجه", CMessageBoxButton.OK, CMessageBoxIcon.I);
            }
        }
        /// <summary>
        /// Changes the active company and then asks for that company's financial year. Once a
        /// company is picked, the year id is cleared so that a year belonging to the previous
        /// company is never kept with the new one.
        /// </summary>
        private async Task CurrentCompanyChoice()
        {
            if (await _stateChecker.EnsureExitAnyCompanyAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<MyCompanyManagementView>();
                return;
            }

            CurrentCompanyChoiceWindow companywindow = _serviceProvider.GetRequiredService<CurrentCompanyChoiceWindow>();
            companywindow = (CurrentCompanyChoiceWindow)WindowSizeHelper.SetLocation(companywindow, System.Windows.Application.Current.MainWindow);
            companywindow.TitleText = "انتخاب شرکت فعال";
            companywindow.SubTitleText = "شرکتی را انتخاب کنید که از این پس کلیه اسناد، گزارش‌ها و عملیات مالی بر اساس آن انجام می‌شود.";
            await companywindow.InitializeAsync();
            // Only an explicit true result from the dialog proceeds; a cancelled dialog leaves the
            // shared state and the page untouched.
            if (companywindow.ShowDialog() == true)
            {
                Content = new DashboardView();
                int oldCompanyId = _appState.CurrentCompanyId;
                int oldFinancialYearId = _appState.CurrentFinancialYearId;

                _appState.CurrentCompanyId = companywindow.SelectedCompany.Id;
                // If the new company has no year, or the user cancels the year dialog, the year id
                // stays at zero, and the next gated page prompts for a year again.
                _appState.CurrentFinancialYearId = 0;

                // Runs after the company id has been replaced, so the check concerns the newly
                // selected company; when it fails, the user lands on year management for that
                // company.
                if (await _stateChecker.EnsureExitAnyFinancialYearAsync() == false)
                {
                    Content = _serviceProvider.GetRequiredService<FinancialYearManagementView>();
                    return;
                }

                CurrentFinancialYearChoiceWindow financialYearwindow = _serviceProvider.GetRequiredService<CurrentFinancialYearChoiceWindow>();
                financialYearwindow = (CurrentFinancialYearChoiceWindow)WindowSizeHelper.SetLocation(financialYearwindow, System.Windows.Application.Current.MainWindow);
                financialYearwindow.TitleText = "انتخاب سال مالی جاری";
                financialYearwindow.SubTitleText = "سال مالی‌ای را انتخاب کنید که اسناد حسابداری، گزارش‌ها و درخت حساب‌ها مربوط به آن است.";
                await financialYearwindow.InitializeAsync(companywindow.SelectedCompany.Id);
                if (financialYearwindow.ShowDialog() == true)
                {
                    // The company id is written again with the same value before the year id, so
                    // the state ends with the pair the confirmation message names.
                    _appState.CurrentCompanyId = companywindow.SelectedCompany.Id;
                    _appState.CurrentFinancialYearId = financialYearwindow.SelectedFinancialYear.Id;
                    string msg =
                        "شرکت فعال نرم‌افزار به «" + companywindow.SelectedCompany.Name + "» و سال مالی جاری به «" +
                        financialYearwindow.SelectedFinancialYear.Title + "» تغییر یافت.\nاز این پس کلیه اسناد حسابداری، گزارش‌ها و درخت حساب‌ها بر اساس این شرکت و سال مالی نمایش و ثبت خواهند شد.";

                    CMessageBox.Show(msg, "توجه", CMessageBoxButton.OK, CMessageBoxIcon.I);
                }
            }
        }

        private void LoadDashboard()
        {
            // The dashboard is created directly with new rather than resolved from the service
            // provider, so each visit builds a fresh instance.
            Content = new DashboardView();
        }

        /// <summary>
        /// Company management opens with no gate, because it is the page every gate sends the user
        /// to when no company exists.
        /// </summary>
        private void LoadMyCompanyManagement()
        {
            Content = _serviceProvider.GetRequiredService<MyCompanyManagementView>();
        }

        /// <summary>
        /// Year management needs only a company: it applies the company gate and chooses a company
        /// if none is set, but it never checks for existing years, since this page is where they
        /// are created.
        /// </summary>
        private async Task LoadFinancialYearManagement()
        {
            if (await _stateChecker.EnsureExitAnyCompanyAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<MyCompanyManagementView>();
                return;
            }
            if (_appState.CurrentCompanyId <= 0)
            {
                CurrentCompanyChoiceWindow companywindow = _serviceProvider.GetRequiredService<CurrentCompanyChoiceWindow>();
                companywindow = (CurrentCompanyChoiceWindow)WindowSizeHelper.SetLocation(companywindow, System.Windows.Application.Current.MainWindow);
                await companywindow.InitializeAsync();
                if (companywindow.ShowDialog() == false)
                {
                    return;
                }
                _appState.CurrentCompanyId = companywindow.SelectedCompany.Id;
            }
            Content = _serviceProvider.GetRequiredService<FinancialYearManagementView>();
        }
        /// <summary>
        /// Runs the same company and year steps as EnsureCompanyAndFinancialYearAsync but leaves
        /// out the EnsureExitAnyHesabTreeAsync check, whose failure branch itself opens
        /// HesabManagementView.
        /// </summary>
        private async Task LoadHesabManagement()
        {
            if (await _stateChecker.EnsureExitAnyCompanyAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<MyCompanyManagementView>();
                return;
            }
            if (_appState.CurrentCompanyId <= 0)
            {
                CurrentCompanyChoiceWindow companywindow = _serviceProvider.GetRequiredService<CurrentCompanyChoiceWindow>();
                companywindow = (CurrentCompanyChoiceWindow)WindowSizeHelper.SetLocation(companywindow, System.Windows.Application.Current.MainWindow);
                await companywindow.InitializeAsync();
                if (companywindow.ShowDialog() == false)
                {
                    return;
                }
                _appState.CurrentCompanyId = companywindow.SelectedCompany.Id;
            }
            
            if (await _stateChecker.EnsureExitAnyFinancialYearAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<FinancialYearManagementView>();
                return;
            }
            // The year dialog opens only when no year id is set; an existing selection is reused
            // without asking again.
            if (_appState.CurrentFinancialYearId <= 0)
            {
                CurrentFinancialYearChoiceWindow financialYearwindow = _serviceProvider.GetRequiredService<CurrentFinancialYearChoiceWindow>();
                financialYearwindow = (CurrentFinancialYearChoiceWindow)WindowSizeHelper.SetLocation(financialYearwindow, System.Windows.Application.Current.MainWindow);
                await financialYearwindow.InitializeAsync();
                if (financialYearwindow.ShowDialog() == false)
                {
                    return;
                }
                _appState.CurrentFinancialYearId = financialYearwindow.SelectedFinancialYear.Id;
            }
            Content = _serviceProvider.GetRequiredService<HesabManagementView>();
        }
        /// <summary>
        /// DateValidationManager is checked before any company or year gate. When it fails, a
        /// standard WPF warning box with right-to-left reading options is shown and Content is not
        /// changed.
        /// </summary>
        private async Task LoadSanadHa()
        {
            if (DateValidationManager.EnsureValidDate() == true)
            {
                // A false result means the gate has already redirected Content or the user
                // cancelled a dialog, so this method only returns.
                if (!await EnsureCompanyAndFinancialYearAsync()) return;
                Content = _serviceProvider.GetRequiredService<SanadHaView>();
            }
            else
            {
                System.Windows.MessageBox.Show("اعتبارسنجی نرم‌افزار با موفقیت انجام نشد؛ در نتیجه امکان مشاهده این صفحه وجود ندارد." + Environment.NewLine + "به منظور اعتبار سنجی  لازم است نرم افزار به اینترنت متصل باشد",
                    "خطای اعتبارسنجی",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK,
                    MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
            }
        }
        /// <summary>
        /// Document-entry page, guarded by the full gate: company, financial year and the hesab
        /// tree check.
        /// </summary>
        private async Task LoadSabtSanad()
        {
            if (!await EnsureCompanyAndFinancialYearAsync()) return;
            Content = _serviceProvider.GetRequiredService<SanadSourceSystemView>();
        }
        private void LoadAccountTree()
        {

        }
        private void LoadCustomers()
        {

        }
        private void LoadSuppliers()
        {

        }
        /// <summary>
        /// The report pages below all share this pattern: run the full gate, then resolve the view
        /// from the provider only when every check passes.
        /// </summary>
        private async Task LoadDafaterElectonic()
        {
            if (!await EnsureCompanyAndFinancialYearAsync()) return;
            Content = _serviceProvider.GetRequiredService<DafaterElectonicView>();
        }

        private async Task LoadRizAsnadMali()
        {
            if (!await EnsureCompanyAndFinancialYearAsync()) return;
            Content = _serviceProvider.GetRequiredService<RizAsnadMaliView>();
        }

        private async Task LoadTrialBalances()
        {
            if (!await EnsureCompanyAndFinancialYearAsync()) return;
            Content = _serviceProvider.GetRequiredService<TrialBalanceView>();
        }
        private async Task LoadAccountsReport()
        {
            if (!await EnsureCompanyAndFinancialYearAsync()) return;
            Content = _serviceProvider.GetRequiredService<AccountsReportView>();
        }
        private async Task LoadProfitLossMande()
        {
            if (!await EnsureCompanyAndFinancialYearAsync()) return;
            Content = _serviceProvider.GetRequiredService<ProfitLossAndMandeView>();
        }

        /// <summary>
        /// Input opens with no company or year gate.
        /// </summary>
        private void LoadInput()
        {
            Content = _serviceProvider.GetRequiredService<InputView>();
        }

        private void LoadOutput()
        {
        }

        /// <summary>
        /// Settings uses the full gate, so the hesab tree check must also pass before the page
        /// opens.
        /// </summary>
        private async Task LoadSetting()
        {
            if (!await EnsureCompanyAndFinancialYearAsync()) return;
            Content = _serviceProvider.GetRequiredService<SettingView>();
        }

        /// <summary>
        /// Backup needs only a company, so EnsureJustCompanyAsync is used and financial years and
        /// the hesab tree are not checked.
        /// </summary>
        private async Task LoadBackup()
        {
            if (!await EnsureJustCompanyAsync()) return;
            Content = _serviceProvider.GetRequiredService<BackupView>();
        }

        /// <summary>
        /// Registry and Help, like Input, need no gate and resolve their views directly.
        /// </summary>
        private void LoadRegistry()
        {
            Content = _serviceProvider.GetRequiredService<RegisteryView>();
        }

        private void LoadHelp()
        {
            Content = _serviceProvider.GetRequiredService<HelpView>();
        }
        private void LoadReports()
        {
        }

        /// <summary>
        /// Checks run in a fixed order: any company exists, a company is chosen, any year exists, a
        /// year is chosen, any hesab tree exists. A missing record redirects Content to the page
        /// that creates it and returns false, while a cancelled dialog returns false with Content
        /// unchanged. For example, with a company chosen, year id 0 and the year dialog cancelled,
        /// it returns false at the year step.
        /// </summary>
        private async Task<bool> EnsureCompanyAndFinancialYearAsync()
        {
            if (await _stateChecker.EnsureExitAnyCompanyAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<MyCompanyManagementView>();
                return false;
            }
            // Only the id is checked here; a positive id is trusted as a valid selection without
            // looking it up.
            if (_appState.CurrentCompanyId <= 0)
            {
                CurrentCompanyChoiceWindow companyWindow = _serviceProvider.GetRequiredService<CurrentCompanyChoiceWindow>();
                companyWindow = (CurrentCompanyChoiceWindow)WindowSizeHelper.SetLocation(companyWindow, System.Windows.Application.Current.MainWindow);
                await companyWindow.InitializeAsync();
                if (companyWindow.ShowDialog() == false)
                {
                    return false;
                }
                _appState.CurrentCompanyId = companyWindow.SelectedCompany.Id;
            }
            // Runs only after a company id is in place, because the company dialog above may have
            // just set it.
            if (await _stateChecker.EnsureExitAnyFinancialYearAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<FinancialYearManagementView>();
                return false;
            }
            if (_appState.CurrentFinancialYearId <= 0)
            {
                CurrentFinancialYearChoiceWindow financialYearWindow = _serviceProvider.GetRequiredService<CurrentFinancialYearChoiceWindow>();
                financialYearWindow = (CurrentFinancialYearChoiceWindow)WindowSizeHelper.SetLocation(financialYearWindow, System.Windows.Application.Current.MainWindow);
                // The year dialog is initialised without an explicit company id, as in the other
                // gates.
                await financialYearWindow.InitializeAsync();
                if (financialYearWindow.ShowDialog() == false)
                {
                    return false;
                }
                _appState.CurrentFinancialYearId = financialYearWindow.SelectedFinancialYear.Id;
            }
            // Last check. When it fails, the user is sent to HesabManagementView even though a
            // company and year are now set, and those ids remain chosen.
            if (await _stateChecker.EnsureExitAnyHesabTreeAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<HesabManagementView>();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reduced gate for pages that depend only on a company: the same first two steps as
        /// EnsureCompanyAndFinancialYearAsync, then true.
        /// </summary>
        private async Task<bool> EnsureJustCompanyAsync()
        {
            if (await _stateChecker.EnsureExitAnyCompanyAsync() == false)
            {
                Content = _serviceProvider.GetRequiredService<MyCompanyManagementView>();
                return false;
            }
            if (_appState.CurrentCompanyId <= 0)
            {
                CurrentCompanyChoiceWindow companyWindow = _serviceProvider.GetRequiredService<CurrentCompanyChoiceWindow>();
                companyWindow = (CurrentCompanyChoiceWindow)WindowSizeHelper.SetLocation(companyWindow, System.Windows.Application.Current.MainWindow);
                await companyWindow.InitializeAsync();
                if (companyWindow.ShowDialog() == false)
                {
                    return false;
                }
                _appState.CurrentCompanyId = companyWindow.SelectedCompany.Id;
            }

            return true;
        }
        #endregion

        #region AppSteteHandler
        /// <summary>
        /// متصل کردن PropertyChanged به تغییرات AppState
        /// </summary>
        private void AttachAppStateHandler()
        {
            // With this subscription, every write to the shared ids, whether from this class or
            // from other code holding the same service, refreshes the bound company and year.
            _appState.PropertyChanged += AppState_PropertyChanged;
        }
        /// <summary>
        /// Because this is an async void event handler, an exception escaping it could not be
        /// awaited by the caller, so all failures are caught here and shown. Changes to any other
        /// property name are ignored.
        /// </summary>
        private async void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                //ویرایش کمپانی
                if (e.PropertyName == nameof(_appState.CurrentCompanyId))
                {
                    // Reloads the company by the new id; SetProperty then notifies the view so the
                    // displayed company follows the shared state.
                    CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, true);
                }
                //ویرایش سال مالی
                else if (e.PropertyName == nameof(_appState.CurrentFinancialYearId))
                {
                    // The same reload for the financial year. An id of zero, as written by
                    // SetAppStateAsync and CurrentCompanyChoice, is passed to the service as it
                    // is.
                    CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, true);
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
