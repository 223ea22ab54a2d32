/*
 * Code-behind for a user control whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace Lantavia.UI.Views.SanadSourceSystem.Excel
{
    public partial class MoadianSalesExcelView : UserControl
    {
        public MoadianSalesExcelView()
        {
            InitializeComponent();
        }
    }
}
