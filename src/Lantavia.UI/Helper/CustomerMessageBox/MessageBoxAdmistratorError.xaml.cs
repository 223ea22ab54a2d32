/*
 * Code-behind for a fixed-text window that closes on its button or the Escape key, and attaches
 * itself to the main window during construction.
 */
using System.Windows;
using System.Windows.Input;

namespace Lantavia.UI.Helper.CustomerMessageBox
{
    /// <summary>
    /// پیام «برنامه را با دسترسی مدیر سیستم اجرا کنید»
    /// </summary>
    public partial class MessageBoxAdmistratorError : Window
    {
        public MessageBoxAdmistratorError()
        {
            InitializeComponent();

            // Runs in the constructor, so an owner is set only if the main window is already
            // loaded.
            CMessageBoxWindow.ApplyOwner(this);

            PreviewKeyDown += (_, e) =>
            {
                if (e.Key == Key.Escape) { e.Handled = true; Close(); }
            };
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
