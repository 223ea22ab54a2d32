using MaterialDesignThemes.Wpf;
using System.Windows.Controls;

namespace Lantavia.UI.Views.SanadHa
{
    public partial class AddEditRadifView1 : UserControl
    {
        public AddEditRadifView1()
        {
            InitializeComponent();
        }
    }
}
