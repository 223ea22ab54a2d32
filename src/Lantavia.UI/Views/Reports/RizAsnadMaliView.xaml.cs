/*
 * Binds to the RizAsnadMaliViewModel given to the constructor and awaits its InitializeAsync on
 * every Loaded event. Re-adding the control to the visual tree therefore initialises the view
 * model again.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Reports;

namespace Lantavia.UI.Views.Reports;

public partial class RizAsnadMaliView : UserControl
{
    public RizAsnadMaliView(RizAsnadMaliViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        Loaded += RizAsnadMaliView_LoadedAsync;
    }
    private async void RizAsnadMaliView_LoadedAsync(object sender, RoutedEventArgs e)
    {
        if (DataContext is RizAsnadMaliViewModel vm)
            await vm.InitializeAsync();
    }
}
