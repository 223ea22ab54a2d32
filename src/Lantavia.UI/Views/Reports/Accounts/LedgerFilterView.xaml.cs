/*
 * User-control code-behind that does nothing beyond loading its XAML layout and assigns no
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Reports.Accounts;

namespace Lantavia.UI.Views.Reports.Accounts
{
    // LedgerFilterView.xaml
    public partial class LedgerFilterView : UserControl
    {
        public LedgerFilterView()
        {
            InitializeComponent();
        }
    }
}
