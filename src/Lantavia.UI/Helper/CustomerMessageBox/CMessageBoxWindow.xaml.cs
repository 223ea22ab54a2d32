/*
 * Builds the message window shared by CMessageBox and CustomMessageBox. The constructor fills in
 * the text, title and icon, adds one button per choice, and presets Result to the answer that
 * Escape or the close button should give. Callers place the window with ApplyOwner, then open it
 * with ShowModal or the plain Show. A button click records its result; in modal mode it then sets
 * DialogResult, which closes the dialog, and a modeless window closes itself. ParseIcon turns
 * free-text codes into the icon enum and reports whether the code matched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lantavia.Core.Enums;

namespace Lantavia.UI.Helper.CustomerMessageBox;

/// <summary>
/// پنجره مشترک پیام‌باکس (برای CMessageBox و CustomMessageBox)
/// </summary>
public partial class CMessageBoxWindow : Window
{
    /// <summary>
    /// Set only by ShowModal. It decides whether a button closes the window through DialogResult or
    /// through Close; WPF accepts DialogResult only on windows opened with ShowDialog.
    /// </summary>
    private bool _isModal;

    /// <summary>دکمه‌ای که کاربر زد (در صورت بستن با Esc/ضربدر: انصراف/خیر/تایید)</summary>
    public CMessageBoxResult Result { get; private set; }

    public CMessageBoxWindow(string message, string title, CMessageBoxButton buttons, CMessageBoxIcon icon, string okText = null)
    {
        InitializeComponent();

        MessageText.Text = message ?? string.Empty;
        Title = string.IsNullOrWhiteSpace(title) ? DefaultTitle(icon) : title;
        SetIcon(icon);

        // Result is preset to the answer a dismissal without a click stands for: Cancel when a
        // cancel button exists, No for YesNo, and OK for a single button. For example, YesNo
        // closed with Escape returns No.
        switch (buttons)
        {
            case CMessageBoxButton.OKCancel:
                AddButton(okText ?? "تایید", CMessageBoxResult.OK, true);
                AddButton("انصراف", CMessageBoxResult.Cancel);
                Result = CMessageBoxResult.Cancel;
                break;
            case CMessageBoxButton.YesNoCancel:
                AddButton("بله", CMessageBoxResult.Yes, true);
                AddButton("خیر", CMessageBoxResult.No);
                AddButton("انصراف", CMessageBoxResult.Cancel);
                Result = CMessageBoxResult.Cancel;
                break;
            case CMessageBoxButton.YesNo:
                AddButton("بله", CMessageBoxResult.Yes, true);
                AddButton("خیر", CMessageBoxResult.No);
                Result = CMessageBoxResult.No;
                break;
            default:
                // Any unlisted button value, including OK, gets a single confirm button, labelled
                // with okText when one is given.
                AddButton(okText ?? "تایید", CMessageBoxResult.OK, true);
                Result = CMessageBoxResult.OK;
                break;
        }

        // Escape closes the window directly and is marked handled, so Result keeps its preset
        // value and DialogResult is never set to true.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) { e.Handled = true; Close(); }
        };
        // Focuses the first added button, which in every case is the default one.
        Loaded += (_, _) => (ButtonsPanel.Children[0] as Button)?.Focus();
    }

    /// <summary>نمایش مودال؛ DialogResult برابر true اگر تایید/بله زده شود.</summary>
    public bool? ShowModal()
    {
        // Must be set before ShowDialog so that button clicks already see modal mode.
        _isModal = true;
        return ShowDialog();
    }

    /// <summary>تبدیل کد آیکن ("I","W","E","S","Q" یا "warning") به enum؛ در غیر این صورت I.</summary>
    public static CMessageBoxIcon ParseIcon(string code, out bool recognized)
    {
        recognized = true;
        switch (code?.Trim().ToUpperInvariant())
        {
            case "W": case "WARNING": return CMessageBoxIcon.W;
            case "E": case "ERROR": return CMessageBoxIcon.E;
            case "S": case "SUCCESS": return CMessageBoxIcon.S;
            case "Q": case "QUESTION": return CMessageBoxIcon.Q;
            case "I": case "INFO": case "INFORMATION": return CMessageBoxIcon.I;
            default: recognized = false; return CMessageBoxIcon.I;
        }
    }

    /// <summary>مالک پنجره: owner داده‌شده، وگرنه MainWindow برنامه (اگر بارگذاری شده باشد)؛ بی‌مالک: وسط صفحه.</summary>
    internal static void ApplyOwner(Window window, Window owner = null)
    {
        // An explicit owner is used only if it is loaded; otherwise the main window is tried. The
        // candidate is rejected when it is not loaded or is the window itself, and the window is
        // then centred on the screen instead.
        var candidate = owner is { IsLoaded: true } ? owner : Application.Current?.MainWindow;
        if (candidate != null && candidate != window && candidate.IsLoaded)
            window.Owner = candidate;
        else
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    private void AddButton(string text, CMessageBoxResult result, bool isDefault = false)
    {
        var button = new Button
        {
            Content = text,
            MinWidth = 80,
            Padding = new Thickness(10, 4, 10, 4),
            Margin = new Thickness(6, 0, 0, 0),
            IsDefault = isDefault
        };
        button.Click += (_, _) =>
        {
            Result = result;
            // Any result other than OK or Yes, such as No or Cancel, sets DialogResult to false,
            // which still closes the modal dialog.
            if (_isModal)
                DialogResult = result is CMessageBoxResult.OK or CMessageBoxResult.Yes;
            else
                Close();
        };
        ButtonsPanel.Children.Add(button);
    }

    /// <summary>
    /// Picks a glyph and a hex colour for each icon; any other value gets the info look, which uses
    /// the same blue as the question icon.
    /// </summary>
    private void SetIcon(CMessageBoxIcon icon)
    {
        (string glyph, string color) = icon switch
        {
            CMessageBoxIcon.W => ("!", "#FB8C00"),
            CMessageBoxIcon.E => ("×", "#E53935"),
            CMessageBoxIcon.S => ("✓", "#43A047"),
            CMessageBoxIcon.Q => ("؟", "#1E88E5"),
            _ => ("i", "#1E88E5")
        };
        IconGlyph.Text = glyph;
        // Turns the hex colour text into a brush for the icon circle.
        IconEllipse.Fill = (Brush)new BrushConverter().ConvertFromString(color);
    }

    /// <summary>
    /// Title used when the caller passes an empty or whitespace title.
    /// </summary>
    private static string DefaultTitle(CMessageBoxIcon icon) => icon switch
    {
        CMessageBoxIcon.W => "هشدار",
        CMessageBoxIcon.E => "خطا",
        CMessageBoxIcon.S => "موفق",
        CMessageBoxIcon.Q => "پرسش",
        _ => "پیام"
    };
}
