/*
 * Shows the application's update status as bound text and colour, and drives the update flow when
 * clicked. The constructor starts a check that compares the running version with the latest one
 * from UpdateService and sets UpdateText and UpdateColor. A click repeats the lookup and, when a
 * newer version exists and the user agrees, downloads the installer in a progress dialog, shows
 * install steps, starts the installer and shuts the application down. In both paths a
 * latest-version string starting with "ERROR" is treated as a failed lookup.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Lantavia.Business;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using System.Windows.Media;


namespace Lantavia.UI.Views.MainWindow;

public partial class UpdateStatusControl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// One service instance is shared by the startup check and the click handler.
    /// </summary>
    private readonly UpdateService _updateService = new();

    /// <summary>
    /// Placeholder shown until CheckStatusAsync finishes.
    /// </summary>
    private string _updateText = "در حال بررسی...";
    public string UpdateText
    {
        get => _updateText;
        // Raises PropertyChanged on every assignment, even when the value is unchanged.
        set
        {
            _updateText = value;
            OnPropertyChanged(nameof(UpdateText));
        }
    }

    private Brush _updateColor = Brushes.Gray;
    public Brush UpdateColor
    {
        get => _updateColor;
        set
        {
            _updateColor = value;
            OnPropertyChanged(nameof(UpdateColor));
        }
    }

    public UpdateStatusControl()
    {
        InitializeComponent();
        // Binding to itself lets the XAML reach UpdateText and UpdateColor directly, and it
        // replaces any DataContext inherited from a parent.
        this.DataContext = this;
        // Not awaited: the constructor returns at once and the properties change when the lookup
        // completes, with every exception handled inside the method.
        CheckStatusAsync();
    }

    private async Task CheckStatusAsync()
    {
        try
        {
            var current = _updateService.GetCurrentVersion();
            var latest = await _updateService.GetLatestVersionAsync();

            // The error test comes before the comparison so that an error string is never compared
            // as a version.
            if (latest.StartsWith("ERROR"))
            {
                // رنگ نارنجی و متن مناسب در صورت خطای ارتباط با سرور
                UpdateText = "کلیک کنید - خطا در اتصال";
                UpdateColor = Brushes.Orange;
            }
            // مقایسه نسخه‌ها فقط در صورت موفق بودن دریافت نسخه
            else if (_updateService.IsNewVersionAvailable(current, latest))
            {
                UpdateText = "نسخه " + latest + " موجود است - کلیک کنید!";
                UpdateColor = Brushes.Red;
            }
            else
            {
                // The up-to-date case shows BuyerInfo's next-update value instead of a version
                // number.
                UpdateText = "اپدیت بعدی: " + BuyerInfo.nextUpdate() + " - کلیک کنید";
                UpdateColor = Brushes.DarkGray;
            }
        }
        catch
        {
            // خطای غیرمنتظره در هر بخش از متد
            UpdateText = "کلیک کنید - خطای غیرمنتظره";
            UpdateColor = Brushes.Orange;
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // The task is discarded so the event handler can stay synchronous.
        _ = HandleUpdateClickAsync();
    }


    private async Task HandleUpdateClickAsync()
    {
        var current = _updateService.GetCurrentVersion();
        // The version is fetched again on each click instead of reusing the startup result, so a
        // retry after a failed lookup can succeed.
        var latest = await _updateService.GetLatestVersionAsync();

        string message;

        // بررسی خطای دریافت نسخه از سرور
        if (latest.StartsWith("ERROR"))
        {
            message = $"بررسی نسخه جدید از طریق سرور با خطا مواجه شد:\n{latest}\n\nلطفاً برای دریافت نسخه جدید از طریق پیام در شبکه‌های اجتماعی با شماره 09000000000 تماس بگیرید.";
            CustomMessageBox.ShowDialog(message, "خطا", "E");
            UpdateText = "کلیک برای تلاش مجدد";
            UpdateColor = Brushes.OrangeRed;
            return;
        }

        // مقایسه نسخه‌ها فقط در صورت موفق بودن دریافت نسخه
        if (_updateService.IsNewVersionAvailable(current, latest))
        {
            // Answering No leaves the status text and colour unchanged.
            var result = MessageBox.Show(
                $"نسخه جدید ({latest}) در دسترس است. آیا مایل به بروزرسانی هستید؟",
                "بروزرسانی",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
            );

            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    UpdateText = "در حال دانلود...";
                    UpdateColor = Brushes.SteelBlue;

                    // Called synchronously, it returns whether the download succeeded; it passes a
                    // progress reporter to the lambda, which forwards it to
                    // DownloadInstallerAsync.
                    bool success = DownloadDialogHelper.ShowDownloadDialog(
                        "دانلود بروزرسانی",
                        "در حال دریافت فایل، لطفاً منتظر بمانید...",
                        async (progress) => await _updateService.DownloadInstallerAsync(progress)
                    );

                    if (success)
                    {
                        UpdateText = "در حال نصب...";
                        UpdateColor = Brushes.DarkGreen;

                        message = "فایل به‌روزرسانی با موفقیت دانلود شد." + 
                                    "\n\n" +
                           "لطفاً مراحل زیر را برای نصب دنبال کنید:" + "\n" +
                           "۱. در صورتی که پیغام «Windows protected your PC» نمایش داده شد:" + "\n" +
                           "    • روی «More info» کلیک کنید." + "\n" +
                           "    • سپس گزینه «Run anyway» را انتخاب کنید." + "\n\n" +
                           "۲. در پنجره نصب بازشده:" + "\n" +
                           "    • دوبار روی دکمه «Next» کلیک کنید." + "\n" +
                           "    • سپس روی «Install» بزنید." + "\n" +
                           "    • منتظر بمانید تا نصب کامل شود." + "\n" +
                           "    • در پایان، روی «Finish» کلیک کنید." + "\n\n" +
                           "در صورت نمایش پیغام امنیتی یا درخواست دسترسی، گزینه «Yes» را انتخاب نمایید." +
                                    Environment.NewLine + Environment.NewLine +
                                    _updateService.GetDownloadPath();

                        
                        // The dialog blocks until it is dismissed, so the installer starts only
                        // after the steps have been shown, and the application shuts down right
                        // after launching it.
                        CustomMessageBox.ShowDialog(message, "راهنمای نصب", "ادامه");

                        _updateService.RunInstaller();
                        Application.Current.Shutdown();
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the download dialog, the installer launch or the shutdown
                    // ends here and puts the control into the retry state.
                    message = "خطا در دانلود یا اجرای به‌روزرسانی:\n" + ex.Message +
                        Environment.NewLine + Environment.NewLine + "لطفاً برای دریافت نسخه جدید از طریق پیام در شبکه‌های اجتماعی یا تماس با شماره 09000000000 اقدام فرمایید.";
                    CustomMessageBox.ShowDialog(message, "خطا", "E");
                    UpdateText = "کلیک برای تلاش مجدد";
                    UpdateColor = Brushes.OrangeRed;
                }
            }
        }
        else
        {
            message = "مطابق با اطلاعات دریافتی از سرور، نسخه‌ی فعلی نرم‌افزار شما به‌روز است." +
                      "\n\n" +
                      "لطفاً برای دریافت نسخه جدید، از طریق پیام در شبکه‌های اجتماعی با شماره 09000000000 در ارتباط باشید.";
            CustomMessageBox.ShowDialog(message, "پیام", " ");
            // Restores the same next-update text that the startup check shows.
            UpdateText = "اپدیت بعدی: " + BuyerInfo.nextUpdate() + " - کلیک کنید";
            UpdateColor = Brushes.DarkGray;
        }
    }



    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the name only when it is omitted; the setters pass it explicitly.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
