/*
 * Code-behind for a user control that only loads its XAML. No DataContext is assigned in this
 * constructor.
 */
using System.Windows.Controls;

namespace Lantavia.UI.Views.SanadSourceSystem.Excel
{
    /// <summary>
    /// Interaction logic for OtherSoftWareExcelView.xaml
    /// </summary>
    public partial class OtherSoftWareExcelView : UserControl
    {
        public OtherSoftWareExcelView()
        {
            InitializeComponent();
        }
    }
}
