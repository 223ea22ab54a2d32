/*
 * Code-behind for the bank sales Excel view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Lantavia.UI.Views.SanadSourceSystem.Excel;

public partial class BankSalesExcelView : UserControl
{
    public BankSalesExcelView()
    {
        InitializeComponent();
    }
}
