using System;
using System.Windows;
using System.Windows.Interop;

namespace Lantavia.UI.Helper;

public class BaseWindow : Window
{
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The handle and presentation source exist only after source initialization.
        EnsureFullyVisibleOnOwnerScreen();
    }

    private void EnsureFullyVisibleOnOwnerScreen()
    {
        var ownerWindow = Owner ?? Application.Current?.MainWindow;
        IntPtr ownerHandle = ownerWindow != null
            ? new WindowInteropHelper(ownerWindow).Handle
            : new WindowInteropHelper(this).Handle;

        // Uses the owner's monitor, or this window's own when there is no owner or main window.
        var screen = System.Windows.Forms.Screen.FromHandle(ownerHandle);
        var pixelArea = screen.WorkingArea;
        var workingArea = new Rect(pixelArea.Left, pixelArea.Top, pixelArea.Width, pixelArea.Height);
        // WorkingArea is in device pixels; at 150% scaling, 1920 pixels become 1280 units.
        var source = PresentationSource.FromVisual(this);
        if (source?.CompositionTarget != null)
            workingArea.Transform(source.CompositionTarget.TransformFromDevice);

        // غیرفعال‌کردن وسط‌چین ویندوز تا خودمان سایز را محدود و مرکز را محاسبه کنیم
        WindowStartupLocation = WindowStartupLocation.Manual;

        // اگر عرض/ارتفاع نامعتبر بودند، یک مقدار پیش‌فرض بده تا محدود شود
        double width = this.Width > 0 ? this.Width : 800;
        // An unset size is NaN, which fails the > 0 test and takes the default.
        double height = this.Height > 0 ? this.Height : 600;

        // Clamp به اندازه ورک‌اریا
        width = Math.Min(width, workingArea.Width);
        height = Math.Min(height, workingArea.Height);

        // مرکز روی WorkingArea
        Left = workingArea.Left + (workingArea.Width - width) / 2.0;
        Top = workingArea.Top + (workingArea.Height - height) / 2.0;

        // به‌روزرسانی سایز احتمالی که ویندوز تغییر داده بود
        Width = width;
        Height = height;

        MaxWidth = workingArea.Width;
        MaxHeight = workingArea.Height;
    }
}
