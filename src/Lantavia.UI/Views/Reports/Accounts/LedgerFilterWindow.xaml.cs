/*
 * Closes when the LedgerFilterViewModel in its DataContext raises RequestClose, and passes the
 * event's result to DialogResult for the ShowDialog caller. The DataContext must be set before
 * Loaded fires, or no handler is attached.
 */
using System.Windows;
using Lantavia.UI.ViewModels.Reports.Accounts;

namespace Lantavia.UI.Views.Reports.Accounts;

public partial class LedgerFilterWindow : Window
{
    public LedgerFilterWindow()
    {
        InitializeComponent();

        this.Loaded += LedgerFilterWindow_Loaded;
    }

    private void LedgerFilterWindow_Loaded(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is LedgerFilterViewModel vm)
        {
            vm.RequestClose += (s, result) =>
            {
                this.DialogResult = result;
                this.Close();
            };
        }
    }
}
