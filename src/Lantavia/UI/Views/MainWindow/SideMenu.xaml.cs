/*
 * Side navigation menu: clicking a Border item marks it selected, runs the matching load command
 * on the main view model, and then closes the main window's left drawer whatever was clicked. The
 * view model comes from the main window's DataContext on Loaded or from SetViewModel, and one of
 * them must have set it before any item is clicked. Expanding one Expander collapses its siblings,
 * so only one group stays open.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lantavia.UI.ViewModels;

namespace Lantavia.UI.Views.MainWindow
{
    public partial class SideMenu : UserControl
    {
        /// <summary>
        /// The Border currently holding the "Selected" Tag; at most one item carries it at a time.
        /// </summary>
        private Border? _selectedItem;
        /// <summary>
        /// Target of every menu command; null until OnLoaded finds it or SetViewModel assigns it.
        /// </summary>
        private MainViewModel? _mainViewModel;

        public SideMenu()
        {
            InitializeComponent();
            Loaded += OnLoaded;

            // Dashboard starts selected, but only its Tag changes; its load command is not run
            // here.
            SelectMenuItem(Dashboard);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The cast yields null when there is no main window or its DataContext is not a
            // MainViewModel; in that case an earlier value from SetViewModel is kept.
            MainViewModel? vm = Application.Current.MainWindow?.DataContext as MainViewModel;
            if (vm != null)
            {
                _mainViewModel = vm;
            }
        }

        private void SelectMenuItem(Border item)
        {
            if (item is null) return;

            // Clearing the previous Tag first keeps a single selection; reselecting the same
            // Border clears it and then sets it again.
            if (_selectedItem is not null)
                _selectedItem.Tag = null;

            item.Tag = "Selected";
            _selectedItem = item;
        }

        /// <summary>
        /// Lets the owner inject the view model directly; a later Loaded that finds a MainViewModel
        /// overwrites it.
        /// </summary>
        public void SetViewModel(MainViewModel vm)
        {
            _mainViewModel = vm;
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender is not Expander currentExpander)
                return;

            // Only Expanders that are direct children of MenuPanel are collapsed; nested ones are
            // never visited.
            foreach (var expander in MenuPanel.Children.OfType<Expander>())
            {
                if (expander != currentExpander)
                    expander.IsExpanded = false;
            }
        }

        /// <summary>
        /// Handles any mouse button. After the switch, the left drawer closes even if the sender is
        /// not a Border, and global:: is required there because the enclosing
        /// Lantavia.UI.Views.MainWindow namespace would otherwise hide the Lantavia.MainWindow
        /// type.
        /// </summary>
        private void MenuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border item)
            {
                SelectMenuItem(item);

                // Dispatch is by the Border's x:Name, so renaming it in XAML drops its command and
                // an unmatched name runs nothing; for example, a Border named "Others" runs
                // LoadReportsCommand.
                switch (item.Name)
                {
                    case "Dashboard":
                        _mainViewModel!.LoadDashboardCommand.Execute(null);
                        break;
                    case "SabtSanad":
                        _mainViewModel!.LoadSabtSanadCommand.Execute(null);
                        break;
                    case "SanadHa":
                        _mainViewModel!.LoadSanadHaCommand.Execute(null);
                        break;
                    case "HesabManagement":
                        _mainViewModel!.LoadHesabManagementCommand.Execute(null);
                        break;
                    case "FinancialYearManagement":
                        _mainViewModel!.LoadFinancialYearManagementCommand.Execute(null);
                        break;
                    case "MyCompanyManagement":
                        _mainViewModel!.LoadMyCompanyManagementCommand.Execute(null);
                        break;
                    case "AccountTree":
                        _mainViewModel!.LoadAccountTreeCommand.Execute(null);
                        break;
                    case "DafaterElectonic":
                        _mainViewModel!.LoadDafaterElectonicCommand.Execute(null);
                        break;
                    case "RizAsnadMali":
                        _mainViewModel!.LoadRizAsnadMaliCommand.Execute(null);
                        break;
                    case "TrialBalances":
                        _mainViewModel!.LoadTrialBalancesCommand.Execute(null);
                        break;
                    case "ProfitLossMande":
                        _mainViewModel!.LoadProfitLossMandeCommand.Execute(null);
                        break;
                    case "AccountsReport":
                        _mainViewModel!.LoadAccountsReportCommand.Execute(null);
                        break;
                    case "Input":
                        _mainViewModel!.LoadInputCommand.Execute(null);
                        break;
                    case "Output":
                        _mainViewModel!.LoadOutputCommand.Execute(null);
                        break;
                    case "Setting":
                        _mainViewModel!.LoadSettingCommand.Execute(null);
                        break;
                    case "Backup":
                        _mainViewModel!.LoadBackupCommand.Execute(null);
                        break;
                    case "Registry":
                        _mainViewModel!.LoadRegistryCommand.Execute(null);
                        break;
                    case "Help":
                        _mainViewModel!.LoadHelpCommand.Execute(null);
                        break;
                    case "Customers":
                        _mainViewModel!.LoadCustomersCommand.Execute(null);
                        break;
                    case "Suppliers":
                        _mainViewModel!.LoadSuppliersCommand.Execute(null);
                        break;
                    case "Others":
                        _mainViewModel!.LoadReportsCommand.Execute(null);
                        break;
                }
            }

            ((global::Lantavia.MainWindow)Application.Current.MainWindow)!.NavDrawer.IsLeftDrawerOpen = false;
        }
    }
}
