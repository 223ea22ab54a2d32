/*
 * Window code-behind that only loads its XAML; no DataContext is assigned in this class.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Views.Reports.Accounts
{
    // ShowAccountReportWindow.xaml
    public partial class ShowAccountReportWindow : Window
    {
        public ShowAccountReportWindow()
        {
            InitializeComponent();
        }
    }
}
