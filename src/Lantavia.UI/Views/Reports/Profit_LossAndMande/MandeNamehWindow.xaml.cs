/*
 * Window code-behind that runs InitializeComponent and nothing else, setting no DataContext and
 * handling no events.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Views.Reports.Profit_LossAndMande
{
    /// <summary>
    /// Interaction logic for MandeNamehWindow.xaml
    /// </summary>
    public partial class MandeNamehWindow : Window
    {
        public MandeNamehWindow()
        {
            InitializeComponent();
        }
    }
}
