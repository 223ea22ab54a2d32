/*
 * Code-behind that only loads the XAML layout; bindings resolve against whatever DataContext is
 * inherited.
 */
using System.Windows;
using System.Windows.Controls;
namespace Lantavia.UI.Views.InputOutput.Content;

public partial class GeneralBuyImportView : UserControl
{
    public GeneralBuyImportView()
    {
        InitializeComponent();
    }
}
