/*
 * Accepts a license file dropped onto the view and hands its path to RegisteryViewModel for
 * import. It also starts the view model's initialisation once the control has loaded. All the drag
 * handlers use one test: exactly one file whose name is license.lic, in any letter case. DragOver
 * shows DropOverlay only while that test holds, and DragLeave and Drop both hide it. A single
 * dropped file with another name triggers a warning, and drops of several files or non-file data
 * are ignored.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Lantavia.UI.ViewModels.Registery;

namespace Lantavia.UI.Views.Registery
{
    public partial class RegisteryView : UserControl
    {
        public RegisteryView(RegisteryViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            Loaded += View_Loaded;
        }
        /// <summary>
        /// Task.Yield returns control to the dispatcher before InitializeAsync starts, so the rest
        /// of the Loaded processing runs first. Loaded fires each time the control enters the
        /// visual tree, so initialisation runs again on every re-entry.
        /// </summary>
        private async void View_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Yield();
            if (DataContext is RegisteryViewModel viewModel)
                await viewModel.InitializeAsync();
        }
        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files is not null && files.Length == 1)
                {
                    string fileName = Path.GetFileName(files[0]);
                    if (fileName.Equals("license.lic", StringComparison.OrdinalIgnoreCase))
                    {
                        e.Effects = DragDropEffects.Copy;
                        DropOverlay.Visibility = Visibility.Visible; // show overlay
                        e.Handled = true;
                        return;
                    }
                }
            }

            // Every other payload lands here, for example two files, or one file named
            // license.txt. Setting None with Handled true shows the no-drop cursor and hides the
            // overlay.
            e.Effects = DragDropEffects.None;
            DropOverlay.Visibility = Visibility.Collapsed; // hide overlay
            e.Handled = true;
        }

        private void Grid_DragLeave(object sender, DragEventArgs e)
        {
            DropOverlay.Visibility = Visibility.Collapsed; // hide overlay when dragging leaves
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            DropOverlay.Visibility = Visibility.Collapsed; // hide overlay when dropping

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files is not null && files.Length == 1)
                {
                    string droppedFile = files[0];
                    string fileName = Path.GetFileName(droppedFile);

                    if (fileName.Equals("license.lic", StringComparison.OrdinalIgnoreCase))
                    {
                        if (DataContext is RegisteryViewModel viewModel)
                        {
                            // The import runs on a thread-pool thread and the returned task is
                            // discarded. Drop therefore returns at once, and the import's outcome
                            // is not observed here.
                            _ = Task.Run(async () =>
                            {
                                await viewModel.ImportLicenseFromFileAsync(droppedFile);
                            });
                        }
                    }
                    else
                    {
                        // This is reached only for one dropped file with a different name. Drops
                        // of several files skip this branch entirely.
                        MessageBox.Show("لطفاً فقط فایل «license.lic» را رها کنید.",
                                      "فایل نامعتبر",
                                      MessageBoxButton.OK,
                                      MessageBoxImage.Warning);
                    }
                }
            }
        }
    }
}
