/*
 * Builds a user control that takes its view model as data context and, once the control has
 * loaded, awaits that view model's initialization.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Reports;

namespace Lantavia.UI.Views.Reports;

public partial class DafaterElectonicView : UserControl
{
    public DafaterElectonicView(DafaterElectonicViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        Loaded += View_LoadedAsync;
    }

    private async void View_LoadedAsync(object sender, RoutedEventArgs e)
    {
        if(DataContext is DafaterElectonicViewModel vm)
        await vm.InitializeAsync();
    }
}
