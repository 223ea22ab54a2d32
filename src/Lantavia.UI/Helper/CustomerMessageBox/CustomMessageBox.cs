/*
 * Shows a single-button message box either modally, returning the dialog result, or modelessly
 * without waiting. Both paths parse the string code with ParseCode, where an unrecognised
 * non-blank code becomes the confirm button's caption instead of an icon. Both build a
 * CMessageBoxWindow with an OK button and place it with ApplyOwner. Calls from a background thread
 * are re-run on the application dispatcher.
 */
using System.Windows;
using Lantavia.Core.Enums;

namespace Lantavia.UI.Helper.CustomerMessageBox;

/// <summary>
/// پیام‌باکس ساده با یک دکمه (مودال یا غیرمودال)
/// </summary>
public static class CustomMessageBox
{
    /// <summary>
    /// نمایش مودال. iconCode: "E"، "W"، "S"، "I"؛ اگر کلمه‌ی دیگری باشد (مثلاً "ادامه") متن دکمه می‌شود.
    /// </summary>
    public static bool? ShowDialog(string message, string title = null, string iconCode = null, Window owner = null)
    {
        var icon = ParseCode(iconCode, out string okText);
        return ShowDialogCore(message, title, icon, okText, owner);
    }

    public static bool? ShowDialog(string message, string title, CMessageBoxIcon icon, Window owner = null)
        => ShowDialogCore(message, title, icon, null, owner);

    /// <summary>نمایش غیرمودال (Show)</summary>
    public static void Show(string message, string title, string iconCode = null)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            // Invoke waits only until the window is shown, not until it is closed, because Show
            // returns immediately.
            dispatcher.Invoke(() => Show(message, title, iconCode));
            return;
        }

        var icon = ParseCode(iconCode, out string okText);
        var window = new CMessageBoxWindow(message, title, CMessageBoxButton.OK, icon, okText);
        // No owner is passed here, so the main window becomes the owner when it is loaded.
        CMessageBoxWindow.ApplyOwner(window);
        window.Show();
    }

    private static bool? ShowDialogCore(string message, string title, CMessageBoxIcon icon, string okText, Window owner)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
            return dispatcher.Invoke(() => ShowDialogCore(message, title, icon, okText, owner));

        var window = new CMessageBoxWindow(message, title, CMessageBoxButton.OK, icon, okText);
        CMessageBoxWindow.ApplyOwner(window, owner);
        // Returns true only when the confirm button is pressed; Escape or the close button give
        // false.
        return window.ShowModal();
    }

    private static CMessageBoxIcon ParseCode(string iconCode, out string okText)
    {
        var icon = CMessageBoxWindow.ParseIcon(iconCode, out bool recognized);
        // Example: "Continue" is not recognised, so it becomes okText and the info icon is used;
        // "E" or null leave okText null.
        okText = !recognized && !string.IsNullOrWhiteSpace(iconCode) ? iconCode.Trim() : null;
        return icon;
    }
}
