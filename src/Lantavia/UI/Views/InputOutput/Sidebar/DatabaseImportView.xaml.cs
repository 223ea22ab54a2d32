/*
 * Code-behind that only loads the control's XAML layout and sets no DataContext of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Views.InputOutput.Content;

public partial class DatabaseImportView : UserControl
{
    public DatabaseImportView()
    {
        InitializeComponent();
    }
}
