/*
 * Plain window code-behind: the constructor loads the XAML layout, and the class adds no state,
 * commands or event handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Views.Reports.Profit_LossAndMande
{
    /// <summary>
    /// Interaction logic for ShowProfitAndLossWindow.xaml
    /// </summary>
    public partial class ShowProfitAndLossWindow : Window
    {
        public ShowProfitAndLossWindow()
        {
            InitializeComponent();
        }
    }
}
