/*
 * Binds the accounts report view to an injected view model and, once the control has loaded, asks
 * that view model to initialize itself.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Reports.Accounts;

namespace Lantavia.UI.Views.Reports.Accounts
{
    // AccountsReportView.xaml
    public partial class AccountsReportView : UserControl
    {
        public AccountsReportView(AccountsReportViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            Loaded += View_LoadedAsync;
        }

        private async void View_LoadedAsync(object sender, RoutedEventArgs e)
        {
            // Initialization is skipped if DataContext was replaced by another type.
            if (DataContext is AccountsReportViewModel vm)
                await vm.InitializeAsync();
        }
    }
}
