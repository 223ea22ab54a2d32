/*
 * Code-behind for the bank buy Excel view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Lantavia.UI.Views.SanadSourceSystem.Excel;

public partial class BankBuyExcelView : UserControl
{
    public BankBuyExcelView()
    {
        InitializeComponent();
    }
}
