/*
 * Sets the setting view model as DataContext and starts its async initialization once the control
 * has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Setting;
using Task= System.Threading.Tasks.Task;
namespace Lantavia.UI.Views.Setting;

public partial class SettingView : UserControl
{
    public SettingView(SettingViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        Loaded += View_Loaded;

    }
    private async void View_Loaded(object sender, RoutedEventArgs e)
    {
        // Returns control to the dispatcher first, so the Loaded handler finishes before
        // initialization runs.
        await Task.Yield(); 

        // Loaded can fire again when the control re-enters the visual tree, so InitializeAsync may
        // run more than once.
        if (DataContext is SettingViewModel viewModel)
            await viewModel.InitializeAsync();
    }
}
