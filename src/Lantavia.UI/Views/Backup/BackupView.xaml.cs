/*
 * Code-behind that binds the BackupViewModel passed to its constructor as the data context.
 */
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Backup;

namespace Lantavia.UI.Views.Backup;

public partial class BackupView : UserControl
{
    public BackupView(BackupViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
