/*
 * Code-behind that only loads the view's XAML-defined content.
 */
using System.Windows.Controls;

namespace Lantavia.UI.Views.Accounts.SabtHesab;

public partial class AddEditHesabView : UserControl
{
    public AddEditHesabView()
    {
        InitializeComponent();
    }
}
