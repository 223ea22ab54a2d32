/*
 * Code-behind for the Excel sanad view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Lantavia.UI.Views.SanadSourceSystem.Excel;

public partial class ExcelSanadView : UserControl
{
    public ExcelSanadView()
    {
        InitializeComponent();
    }
}
