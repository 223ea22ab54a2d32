/*
 * Shows a modal right-to-left message box and returns the button the user chose. The string
 * overload maps the icon code through CMessageBoxWindow.ParseIcon and ignores whether the code was
 * recognised, so unknown codes show the info icon.
 */
using System.Windows;
using Lantavia.Core.Enums;

namespace Lantavia.UI.Helper.CustomerMessageBox;

/// <summary>
/// پیام‌باکس فارسی (راست‌به‌چپ) با دکمه‌های تایید/انصراف/بله/خیر
/// </summary>
public static class CMessageBox
{
    /// <param name="iconCode">"I"، "W"، "E"، "S"، "Q" (یا "warning")؛ سایر مقادیر = I</param>
    public static CMessageBoxResult Show(string message, string title = "", CMessageBoxButton buttons = CMessageBoxButton.OK,
        string iconCode = "I", Window owner = null)
        => Show(message, title, buttons, CMessageBoxWindow.ParseIcon(iconCode, out _), owner);

    public static CMessageBoxResult Show(string message, string title, CMessageBoxButton buttons, CMessageBoxIcon icon,
        Window owner = null)
    {
        var dispatcher = Application.Current?.Dispatcher;
        // When called off the UI thread, re-runs itself through a blocking Invoke so the window is
        // built on the dispatcher thread and the caller still gets the result.
        if (dispatcher != null && !dispatcher.CheckAccess())
            return dispatcher.Invoke(() => Show(message, title, buttons, icon, owner));

        var window = new CMessageBoxWindow(message, title, buttons, icon);
        CMessageBoxWindow.ApplyOwner(window, owner);
        window.ShowModal();
        return window.Result;
    }
}
