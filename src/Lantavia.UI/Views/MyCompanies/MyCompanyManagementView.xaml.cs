/*
 * User-control code-behind whose bindings resolve against the MyCompanyManagementViewModel passed
 * to the constructor, which becomes the DataContext right after the XAML loads.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.MyCompanies;
using Lantavia.UI.Views.MainWindow;


namespace Lantavia.UI.Views.MyCompanies
{
    // MyCompanyManagementView.xaml
    public partial class MyCompanyManagementView : UserControl
    {
        public MyCompanyManagementView(MyCompanyManagementViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }

    }
}
