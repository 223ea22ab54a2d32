using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Lantavia.UI.Helper;

/// <summary>
/// پنجره نمایش پیشرفت دانلود؛ هنگام بارگذاری کار را اجرا می‌کند و در پایان بسته می‌شود.
/// </summary>
public partial class DownloadDialogWindow : Window
{
    private readonly Func<IProgress<double>, Task> _work;
    private bool _finished;

    /// <summary>خطای رخ‌داده در حین اجرای کار (در صورت وجود)</summary>
    public Exception Error { get; private set; }

    public DownloadDialogWindow(string title, string message, Func<IProgress<double>, Task> work)
    {
        InitializeComponent();
        Title = title ?? string.Empty;
        MessageText.Text = message ?? string.Empty;
        _work = work ?? throw new ArgumentNullException(nameof(work));
        Loaded += OnLoaded;
        Closing += OnClosing;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Progress روی ترد UI ساخته می‌شود تا گزارش‌ها روی همین ترد اجرا شوند
        var progress = new Progress<double>(SetPercent);
        bool ok;
        try
        {
            await Task.Yield(); // اجازه بده پنجره کامل نمایش داده شود
            await _work(progress);
            ok = true;
        }
        catch (Exception ex)
        {
            Error = ex;
            ok = false;
        }
        _finished = true;
        DialogResult = ok;
    }

    private void SetPercent(double value)
    {
        if (double.IsNaN(value)) return;
        value = Math.Clamp(value, 0, 100);
        DownloadProgress.Value = value;
        PercentText.Text = $"{value:0}%";
    }

    // تا پایان کار، بستن پنجره مجاز نیست
    private void OnClosing(object sender, CancelEventArgs e)
    {
        if (!_finished) e.Cancel = true;
    }
}
