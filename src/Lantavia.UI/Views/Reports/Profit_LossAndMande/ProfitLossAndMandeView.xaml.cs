/*
 * Hosts the profit and loss report: the supplied view model becomes DataContext, and each Loaded
 * event awaits its InitializeAsync.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Reports.Profit_LossAndMande;

namespace Lantavia.UI.Views.Reports.Profit_LossAndMande
{
    /// <summary>
    /// Interaction logic for ProfitLossAndMandeView.xaml
    /// </summary>
    public partial class ProfitLossAndMandeView : UserControl
    {
        public ProfitLossAndMandeView(ProfitLossAndMandeViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            Loaded += View_LoadedAsync;
        }

        /// <summary>
        /// Loaded fires again whenever the control re-enters the visual tree, so initialization can
        /// run more than once.
        /// </summary>
        private async void View_LoadedAsync(object sender, RoutedEventArgs e)
        {
            if (DataContext is ProfitLossAndMandeViewModel vm)
                await vm.InitializeAsync();
        }
    }
}
