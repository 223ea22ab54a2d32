/*
 * Window code-behind that uses the ShowElectonicDafaterViewModel passed to its constructor as the
 * DataContext and has no other logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Reports;

namespace Lantavia.UI.Views.Reports
{
    /// <summary>
    /// Interaction logic for ShowElectonicDafaterWindow.xaml
    /// </summary>
    public partial class ShowElectonicDafaterWindow : System.Windows.Window
    {
        public ShowElectonicDafaterWindow(ShowElectonicDafaterViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }
    }
}
