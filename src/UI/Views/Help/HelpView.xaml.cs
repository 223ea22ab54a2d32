/*
 * Hosts the help view, taking its view model from the constructor as the binding context and
 * attaching a handler to the view's Loaded event.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Help;

namespace Lantavia.UI.Views.Help
{
    public partial class HelpView : UserControl
    {
        public HelpView(HelpViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Loaded += View_LoadedAsync;
        }

        private async void View_LoadedAsync(object sender, RoutedEventArgs e)
        {
            if (DataContext is HelpViewModel vm)
            {
            }
        }
    }
}
