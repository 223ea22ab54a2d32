using System.Windows;

namespace Lantavia.UI.Views.SanadHa
{
    /// <summary>
    /// Interaction logic for SanadFilterWindow.xaml
    /// </summary>
    public partial class SanadFilterWindow : Window
    {
        public SanadFilterWindow()
        {
            InitializeComponent();
        }
    }
}
