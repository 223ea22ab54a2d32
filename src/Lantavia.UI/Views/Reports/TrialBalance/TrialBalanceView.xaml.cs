/*
 * Sets the trial balance view model as DataContext and defers its asynchronous initialization
 * until the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Reports.TrialBalance;

namespace Lantavia.UI.Views.Reports.TrialBalance
{
    /// <summary>
    /// Interaction logic for TrialBalanceView.xaml
    /// </summary>
    public partial class TrialBalanceView : UserControl
    {
        public TrialBalanceView(TrialBalanceViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            Loaded += View_LoadedAsync;
        }

        private async void View_LoadedAsync(object sender, RoutedEventArgs e)
        {
            // Uses the current DataContext, not the constructor argument, so a replacement of
            // another type is skipped.
            if (DataContext is TrialBalanceViewModel vm)
                await vm.InitializeAsync();
        }
    }
}
