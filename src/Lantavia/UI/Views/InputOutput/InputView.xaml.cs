/*
 * Code-behind that builds the XAML content and makes the injected InputViewModel the source for
 * all its bindings.
 */
using System.Windows.Controls;
using Lantavia.UI.ViewModels.InputOutput;

namespace Lantavia.UI.Views.InputOutput
{
    public partial class InputView : UserControl
    {
        public InputView(InputViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }
    }
}
