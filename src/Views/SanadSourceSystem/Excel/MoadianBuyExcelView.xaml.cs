/*
 * Code-behind for a user control that only loads its XAML and sets no DataContext here.
 */
using System.Windows.Controls;

namespace Lantavia.UI.Views.SanadSourceSystem.Excel
{
    /// <summary>
    /// Interaction logic for MoadianBuyExcelView.xaml
    /// </summary>
    public partial class MoadianBuyExcelView : UserControl
    {
        public MoadianBuyExcelView()
        {
            InitializeComponent();
        }
    }
}
