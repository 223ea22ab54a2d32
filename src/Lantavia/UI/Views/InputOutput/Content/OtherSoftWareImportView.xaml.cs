/*
 * WPF user control with no logic of its own beyond loading its markup.
 */
using System.Windows.Controls;

namespace Lantavia.UI.Views.InputOutput.Content
{
    public partial class OtherSoftWareImportView : UserControl
    {
        public OtherSoftWareImportView()
        {
            // Without this call the control shows none of its XAML-declared elements.
            InitializeComponent();
        }
    }
}
