/*
 * Window code-behind limited to InitializeComponent, with no fields, handlers or DataContext
 * assignment of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Views.Reports.TrialBalance
{
    /// <summary>
    /// Interaction logic for ShowTrialBalance4ColumnsWindow.xaml
    /// </summary>
    public partial class ShowTrialBalance4ColumnsWindow : Window
    {
        public ShowTrialBalance4ColumnsWindow()
        {
            InitializeComponent();
        }
    }
}
