using System.Windows;

namespace Lantavia.UI.Views.SanadHa
{
    /// <summary>
    /// Interaction logic for SanadSummaryWindow.xaml
    /// </summary>
    public partial class SanadSummaryWindow : Window
    {
        public SanadSummaryWindow()
        {
            InitializeComponent();
        }
    }
}
