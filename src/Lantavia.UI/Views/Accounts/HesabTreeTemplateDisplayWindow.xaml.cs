/*
 * Code-behind that only loads the window's XAML-defined content.
 */
using System.Windows;

namespace Lantavia.UI.Views.Accounts;

public partial class HesabTreeTemplateDisplayWindow : Window
{
    public HesabTreeTemplateDisplayWindow()
    {
        InitializeComponent();
    }
}
