/*
 * Code-behind that uses the view model received through its constructor as the data context.
 */
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Accounts;

namespace Lantavia.UI.Views.Accounts;

public partial class HesabManagementView : UserControl
{
    public HesabManagementView(HesabManagementViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
