/*
 * Code-behind that binds the injected view model and asks it to load its data whenever the view
 * raises Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.FinancialYears;

namespace Lantavia.UI.Views.FinancialYears;

public partial class FinancialYearManagementView : UserControl
{
    public FinancialYearManagementView(FinancialYearManagementViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        Loaded += FinancialYearManagementView_LoadedAsync;
    }
    private async void FinancialYearManagementView_LoadedAsync(object sender, RoutedEventArgs e)
    {
        // The type check skips loading if DataContext has since been replaced with another object;
        // Loaded can fire again after reattachment, which runs InitializeAsync again.
        if (DataContext is FinancialYearManagementViewModel vm)
            await vm.InitializeAsync();
    }
}
