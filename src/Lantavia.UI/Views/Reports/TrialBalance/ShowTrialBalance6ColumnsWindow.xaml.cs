/*
 * Window code-behind that only loads its XAML layout and keeps no state, handlers or DataContext
 * setup in the class.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Views.Reports.TrialBalance
{
    /// <summary>
    /// Interaction logic for ShowTrialBalance6ColumnsWindow.xaml
    /// </summary>
    public partial class ShowTrialBalance6ColumnsWindow : Window
    {
        public ShowTrialBalance6ColumnsWindow()
        {
            InitializeComponent();
        }
    }
}
