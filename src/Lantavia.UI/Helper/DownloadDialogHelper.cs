using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.Helper;

/// <summary>
/// نمایش پنجره مودال پیشرفت دانلود
/// </summary>
public static class DownloadDialogHelper
{
    /// <summary>
    /// کار <paramref name="work"/> را با نوار پیشرفت (درصد ۰ تا ۱۰۰) اجرا می‌کند.
    /// true اگر کار کامل شود؛ خطای کار پس از بسته شدن پنجره دوباره پرتاب می‌شود.
    /// </summary>
    public static bool ShowDownloadDialog(string title, string message, Func<IProgress<double>, Task> work)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
            return dispatcher.Invoke(() => ShowDownloadDialog(title, message, work));

        var window = new DownloadDialogWindow(title, message, work);
        CMessageBoxWindow.ApplyOwner(window);

        bool? result = window.ShowDialog();

        if (window.Error != null)
            ExceptionDispatchInfo.Capture(window.Error).Throw();

        return result == true;
    }
}
