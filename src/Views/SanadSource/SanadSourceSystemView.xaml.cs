/*
 * Takes its view model as a constructor argument and sets it as the DataContext, so the XAML
 * bindings resolve against that instance.
 */
using System.Windows.Controls;
using Lantavia.UI.ViewModels.SanadSourceSystem;

namespace Lantavia.UI.Views.SanadSourceSystem;

public partial class SanadSourceSystemView : UserControl
{
    public SanadSourceSystemView(SanadSourceSystemViewModel viewModel)
    {
        InitializeComponent();
        
        DataContext = viewModel;
       
    }
}
