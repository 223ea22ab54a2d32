/*
 * Code-behind that only loads the window's XAML-defined content.
 */
using System.Windows;

namespace Lantavia.UI.Views.Accounts.SabtHesab;

public partial class AddEditHesabTreeWindow : Window
{
    public AddEditHesabTreeWindow()
    {
        InitializeComponent();
    }
}
