/*
 * Shows the add/edit view model as a dialog window. The constructor binds the view model as
 * DataContext, hands it a callback that sets DialogResult and closes the window, and subscribes to
 * KeyDown so F1 opens help. Both the F1 handler and the help button call ShowHelp, which displays
 * a fixed text in the custom message box.
 */
using System.Windows;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.ViewModels.SanadHa;
using Lantavia.Core.Enums;

namespace Lantavia.UI.Views.SanadHa
{
    /// <summary>
    /// Interaction logic for AddEditSanadWindow.xaml
    /// </summary>
    public partial class AddEditSanadWindow : Window
    {
        public AddEditSanadWindow(AddEditSanadViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            // The view model ends the dialog through this delegate. Setting DialogResult requires
            // the window to have been opened with ShowDialog, because WPF throws otherwise.
            viewModel.CloseWithResultAction = result => { DialogResult = result; Close(); };
            
            // ✅ اضافه کردن کلید میانبر F1 برای راهنما
            KeyDown += Event_KeyDown;
        }

        private void Event_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                ShowHelp();
                // Marking the key as handled stops F1 from travelling on to other handlers along
                // the event route.
                e.Handled = true;
            }
        }
        
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void ShowHelp()
        {
            // The Persian help text explains three things: dragging rows to reorder them, saving
            // only once debit and credit totals balance, and opening the account tree without
            // closing this form.
            string helpMessage = "📚 راهنمای کامل سند حسابداری:\n\n" +
                                "🔄 جابه‌جایی ردیف‌ها:\n" +
                                "• هر ردیف را با ماوس بگیرید و بکشید\n" +
                                "• در هر جای دلخواه رها کنید\n" +
                                "• ترتیب ردیف‌ها به همین صورت ذخیره می‌شود\n\n" +
                                "💾 ذخیره سند:\n" +
                                "• پس از اتمام کار، روی دکمه \"ذخیره سند\" کلیک کنید\n" +
                                "• قبل از ذخیره، حتماً از تراز بودن مبالغ بدهکار و بستانکار اطمینان حاصل کنید\n" +
                                "• در صورت عدم تراز، پیغام خطا نمایش داده می‌شود\n\n" +
                                "🌳 ثبت/ویرایش حساب‌ها:\n" +
                                "• بدون نیاز به بستن فرم سند جاری\n" +
                                "• روی دکمه \"ثبت/ویرایش حسابها\" کلیک کنید\n" +
                                "• پنجره درخت حساب باز می‌شود\n" +
                                "• پس از ویرایش، پنجره را ببندید و به کار خود ادامه دهید\n" +
                                "• تغییرات بلافاصله در دسترس خواهد بود\n\n" +
                                "✅ پس از انجام همه تغییرات، حتماً روی ذخیره سند کلیک کنید.\n\n" +
                                "⌨️ کلید میانبر: F1 - نمایش راهنما";
                                
            CMessageBox.Show(helpMessage, "راهنمای سند حسابداری", CMessageBoxButton.OK, "I");
        }
    }
}
