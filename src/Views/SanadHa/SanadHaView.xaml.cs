/*
 * Code-behind for a view that loads its XAML and uses the injected view model as its DataContext.
 */
using System.Windows.Controls;
using Lantavia.UI.ViewModels.SanadHa;

namespace Lantavia.UI.Views.SanadHa
{
    public partial class SanadHaView : UserControl
    {
        public SanadHaView(SanadHaViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
