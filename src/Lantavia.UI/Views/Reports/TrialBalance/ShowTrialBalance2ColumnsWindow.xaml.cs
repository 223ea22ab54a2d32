/*
 * Window code-behind whose constructor only loads the XAML. The class holds no state and assigns
 * no DataContext itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Views.Reports.TrialBalance
{
    /// <summary>
    /// Interaction logic for ShowTrialBalance2ColumnsWindow.xaml
    /// </summary>
    public partial class ShowTrialBalance2ColumnsWindow : Window
    {
        public ShowTrialBalance2ColumnsWindow()
        {
            InitializeComponent();
        }
    }
}
