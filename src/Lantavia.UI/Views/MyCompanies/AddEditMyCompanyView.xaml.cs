/*
 * User-control code-behind that only loads its XAML layout and sets no DataContext of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Views.MyCompanies
{
    /// <summary>
    /// Interaction logic for AddEditMyCompanyView.xaml
    /// </summary>
    public partial class AddEditMyCompanyView : UserControl
    {
        public AddEditMyCompanyView()
        {
            InitializeComponent();
        }
    }
}
