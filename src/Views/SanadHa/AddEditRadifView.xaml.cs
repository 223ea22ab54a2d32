/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using MaterialDesignThemes.Wpf;
using System.Windows.Controls;

namespace Lantavia.UI.Views.SanadHa
{
    public partial class AddEditRadifView : UserControl
    {
        public AddEditRadifView()
        {
            InitializeComponent();
        }
    }
}
