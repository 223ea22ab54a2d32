/*
 * Code-behind that only loads the XAML layout and adds no behaviour or DataContext.
 */
using System.Windows;
using System.Windows.Controls;
namespace Lantavia.UI.Views.InputOutput.Content;

public partial class GeneralSalesImportView : UserControl
{
    public GeneralSalesImportView()
    {
        InitializeComponent();
    }
}
