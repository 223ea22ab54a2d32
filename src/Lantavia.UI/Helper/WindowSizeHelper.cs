/*
 * Sizes and positions WPF windows relative to the screen work area or to an owner window.
 * AdjustWindowToScreen maximizes a window when the work area is larger in both directions, and
 * otherwise shrinks it to fit and warns the user. SetLocation dims the parent, makes it the owner
 * and caps the child at the parent's size minus a margin, following parent resizes until the child
 * closes. The centering methods defer their work to Loaded or SourceInitialized, so they take
 * effect only when called before the window is shown; they find the monitor with Windows Forms
 * Screen and convert its pixel work area to device-independent units before sizing and clamping.
 */
using System;
using System.Windows;

namespace Lantavia.UI.Helper
{
    public static class WindowSizeHelper
    {
        public static void AdjustWindowToScreen(Window window)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));

            // WorkArea is the primary display without the taskbar, already in device-independent
            // units.
            double screenWidth = SystemParameters.WorkArea.Width;
            double screenHeight = SystemParameters.WorkArea.Height;

            // مقداردهی اولیه مانیتور
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // اندازه گیری اولیه پنجره
            window.UpdateLayout();

            // بهترین اندازه فعلی پنجره
            double windowWidth = window.Width > 0 ? window.Width : window.ActualWidth;
            // An unset Width or Height is NaN, and NaN > 0 is false, so the measured ActualWidth
            // or ActualHeight is used instead.
            double windowHeight = window.Height > 0 ? window.Height : window.ActualHeight;

            // اگر هیچ اندازه‌ای برای پنجره تعیین نشده بود، حداقل اندازه پیش‌فرض را بگذاریم
            if (windowWidth == 0 || windowHeight == 0)
            {
                // If either dimension is still zero, both are replaced together.
                windowWidth = 800;
                windowHeight = 600;
            }

            // بزرگتر بودن اندازه صفحه
            if (screenWidth > windowWidth && screenHeight > windowHeight)
            {
                // Example: work area 1920x1040 and window 1200x800 are smaller in both directions,
                // so the window takes the work-area size and is maximized. If one dimension equals
                // the screen and the other is not larger, neither branch runs and the window is
                // left unchanged.
                window.Width = screenWidth;
                window.Height = screenHeight;
                window.WindowState = WindowState.Maximized;
            }
            // کوچک تر بودن اندازه صفحه
            else if (screenWidth < windowWidth || screenHeight < windowHeight)
            {
                // Example: a 1600x900 window on a 1366x728 work area becomes 1366x728 in the
                // normal state, and the warning is shown.
                window.Width = Math.Min(windowWidth, screenWidth);
                window.Height = Math.Min(windowHeight, screenHeight);
                window.WindowState = WindowState.Normal;

                MessageBox.Show(
                    "رزولوشن مانیتور شما از اندازه پنجره برنامه کوچک\u200Cتر است.\nبرای نمایش صحیح، لطفاً از مانیتور با وضوح بالاتر استفاده کنید.",
                    "هشدار رزولوشن",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        public static Window SetLocation(Window childWindow, Window parent)
        {
            // Kept on each side, so the child may be at most twice this smaller than the parent in
            // each direction.
            double margin = 50;

            // If the main window is also null, the child is returned unchanged and unowned.
            if (parent == null)
                parent = Application.Current.MainWindow;

            if (parent != null)
            {
                // The parent stays dimmed while the child is open; the Closed handler below
                // restores full opacity.
                parent.Opacity = 0.7;

                // حداکثر اندازه پنجره فرزند بر اساس اندازه پنجره والد منهای حاشیه‌ها
                double maxWidth = parent.ActualWidth - 2 * margin;
                // Example: a 1000x700 parent caps the child at 900x600.
                double maxHeight = parent.ActualHeight - 2 * margin;

                childWindow.MaxWidth = maxWidth;
                childWindow.MaxHeight = maxHeight;

                childWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // CenterOwner needs Owner set to have a window to center on.
                childWindow.Owner = parent;

                childWindow.Closed += (s, e) => parent.Opacity = 1;

                // پشتیبانی از تغییر اندازه پنجره والد
                SizeChangedEventHandler onParentSizeChanged = (s, e) =>
                {
                    // Recomputed from the parent's current size so the cap follows later resizes.
                    childWindow.MaxWidth = parent.ActualWidth - 2 * margin;
                    childWindow.MaxHeight = parent.ActualHeight - 2 * margin;
                };
                parent.SizeChanged += onParentSizeChanged;
                // Detaching on close stops the parent from holding and running the handler of a
                // closed child.
                childWindow.Closed += (s, e) => parent.SizeChanged -= onParentSizeChanged;
            }

            // The same instance is returned for chaining; the caller still has to show it.
            return childWindow;
        }

        public static void CenterWindowOnOwner(Window window)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            // Manual placement makes WPF use the Left and Top set later instead of its own startup
            // position.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.ShowInTaskbar = false;
            window.Topmost = false;

            // Render priority runs the callback after queued layout work, so ActualWidth and
            // ActualHeight hold rendered sizes.
            window.Loaded += (_, __) =>
            {
                // dispatch to run after final layout
                window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // پیدا کردن پنجره مالک (Owner) یا پنجره اصلی برنامه (Application.Current.MainWindow)
                    Window owner = window.Owner ?? Application.Current.MainWindow;
                    // With no owner and no main window, the window keeps whatever position WPF
                    // gave it.
                    if (owner == null) return;

                    var handle = new System.Windows.Interop.WindowInteropHelper(owner).Handle;
                    // The monitor holding most of the owner is chosen; its WorkingArea is in
                    // physical pixels.
                    var screen = System.Windows.Forms.Screen.FromHandle(handle);

                    // محاسبه  محدوده شاشه بر حسب واحد های دستگاه (پیکسل عایق بندی شده اگر DPI > 100%)
                    var wa = screen.WorkingArea;

                    // تبدیل به واحدهای مستقل از دستگاه
                    var source = System.Windows.PresentationSource.FromVisual(window);
                    // Without a presentation source the factors stay 1, treating pixels as units.
                    double dpiX = 1.0, dpiY = 1.0;
                    if (source?.CompositionTarget != null)
                    {
                        dpiX = source.CompositionTarget.TransformFromDevice.M11;
                        // These factors come from this window's own source; at 150% scaling M11 is
                        // about 0.667, so 1920 pixels become 1280 units.
                        dpiY = source.CompositionTarget.TransformFromDevice.M22;
                    }

                    double left = wa.Left * dpiX;
                    double top = wa.Top * dpiY;
                    double width = wa.Width * dpiX;
                    double height = wa.Height * dpiY;

                    // Use actual rendered size after layout
                    double childWidth = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
                    double childHeight = window.ActualHeight > 0 ? window.ActualHeight : window.Height;

                    // Fallback بر اساس تنظیمات اندازه پنجره
                    if (childWidth <= 0) childWidth = 800;
                    // Fallback size when neither the rendered nor the set size is positive.
                    if (childHeight <= 0) childHeight = 600;

                    // Constrain the child window to not exceed the screen's working area
                    childWidth = Math.Min(childWidth, width);
                    childHeight = Math.Min(childHeight, height);

                    // محاسبه موقعیت  پنجره جدید نسبت به محدوده نمایشگاه
                    window.Left = left + (width - childWidth) / 2;
                    // The window is centered on the monitor's work area, not on the owner;
                    // example: a 1280x680 area at the origin with an 800x600 child gives Left 240
                    // and Top 40.
                    window.Top = top + (height - childHeight) / 2;
                    window.Width = childWidth;
                    window.Height = childHeight;
                    window.MaxWidth = width;
                    // The maximum size keeps later user resizing within the work area.
                    window.MaxHeight = height;

                }), System.Windows.Threading.DispatcherPriority.Render);
            };
        }

        public static void CenterOnOwnerOrWorkArea(Window window, double minWidth, double minHeight)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            // The window stays invisible until it has been placed; the Render-priority call at the
            // end restores opacity.
            window.Opacity = 0; // Hide initially to prevent visible jump
            // SourceInitialized fires once the window handle exists and before the first paint, so
            // the size and position are applied before anything is drawn.
            window.SourceInitialized += (s, e) =>
            {
                // Determine owner or main window
                Window owner = window.Owner ?? Application.Current.MainWindow;
                // The owner's monitor is used only when the owner is loaded; otherwise this
                // window's own handle, which exists at this point, picks the monitor.
                var targetWindow = (owner != null && owner.IsLoaded) ? owner : window;

                var hwnd = new System.Windows.Interop.WindowInteropHelper(targetWindow).Handle;
                var screen = System.Windows.Forms.Screen.FromHandle(hwnd);

                var wa = screen.WorkingArea; // System coordinates
                var source = System.Windows.PresentationSource.FromVisual(targetWindow);
                double dpiX = 1.0, dpiY = 1.0;
                if (source?.CompositionTarget != null)
                {
                    dpiX = source.CompositionTarget.TransformFromDevice.M11;
                    dpiY = source.CompositionTarget.TransformFromDevice.M22;
                }
                Rect area = new Rect(wa.Left * dpiX, wa.Top * dpiY, wa.Width * dpiX, wa.Height * dpiY);

                double desiredWidth = window.Width > 0 ? window.Width : minWidth;
                // An unset Width or Height is NaN, which fails the > 0 test, so the minimum is
                // used.
                double desiredHeight = window.Height > 0 ? window.Height : minHeight;
                double desiredLeft, desiredTop;
                double chosenWidth = Math.Min(Math.Max(desiredWidth, minWidth), area.Width);
                // The size is clamped between the minimum and the work area, with the work area
                // winning: a desired 500 with minimum 700 becomes 700, and a minimum of 1500 on a
                // 1280 area becomes 1280.
                double chosenHeight = Math.Min(Math.Max(desiredHeight, minHeight), area.Height);

                window.Width = chosenWidth;
                window.Height = chosenHeight;

                // The window is centered on the owner only when the owner is in the normal state;
                // a maximized or minimized owner falls back to the work-area center.
                if (owner != null && owner.IsLoaded && owner.WindowState == WindowState.Normal)
                {
                    desiredLeft = owner.Left + (owner.ActualWidth - chosenWidth) / 2.0;
                    desiredTop = owner.Top + (owner.ActualHeight - chosenHeight) / 2.0;
                }
                else
                {
                    desiredLeft = area.Left + (area.Width - chosenWidth) / 2.0;
                    desiredTop = area.Top + (area.Height - chosenHeight) / 2.0;
                }


                // Clamp to work area bounds
                window.Left = Math.Max(area.Left, Math.Min(desiredLeft, area.Right - chosenWidth));
                // Keeps the whole window inside the work area; example: desired Left 1200, width
                // 700 and right edge 1280 give Left 580.
                window.Top = Math.Max(area.Top, Math.Min(desiredTop, area.Bottom - chosenHeight));

                // Reveal the window after positioning
                window.Dispatcher.BeginInvoke(new Action(() => window.Opacity = 1), System.Windows.Threading.DispatcherPriority.Render);
            };
        }

        public static void CenterOnOwnerOrWorkArea(Window window)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            window.WindowStartupLocation = WindowStartupLocation.Manual;

            window.Opacity = 0; // Hide initially to prevent visible jump

            window.SourceInitialized += (s, e) =>
            {
                // Determine owner or main window
                Window owner = window.Owner ?? Application.Current.MainWindow;
                var targetWindow = (owner != null && owner.IsLoaded) ? owner : window;

                var hwnd = new System.Windows.Interop.WindowInteropHelper(targetWindow).Handle;
                var screen = System.Windows.Forms.Screen.FromHandle(hwnd);

                var wa = screen.WorkingArea; // System coordinates
                var source = System.Windows.PresentationSource.FromVisual(targetWindow);
                double dpiX = 1.0, dpiY = 1.0;
                if (source?.CompositionTarget != null)
                {
                    dpiX = source.CompositionTarget.TransformFromDevice.M11;
                    dpiY = source.CompositionTarget.TransformFromDevice.M22;
                }
                Rect area = new Rect(
                    wa.Left * dpiX,
                    wa.Top * dpiY,
                    wa.Width * dpiX,
                    wa.Height * dpiY);

                // Measuring against the work area yields DesiredSize from the content before any
                // layout pass, used only when no explicit size is set.
                window.Measure(new Size(area.Width, area.Height));
                double desiredWidth = window.Width > 0 ? window.Width :
                                      (window.DesiredSize.Width > 0 ? window.DesiredSize.Width : area.Width * 0.7);
                // The fallback order is explicit size, then measured size, then 70% of the work
                // area, so a 1280-wide area gives 896.
                double desiredHeight = window.Height > 0 ? window.Height :
                                       (window.DesiredSize.Height > 0 ? window.DesiredSize.Height : area.Height * 0.7);

                // محدود کردن اندازه پنجره به محدوده صفحه نمایش
                desiredWidth = Math.Min(desiredWidth, area.Width);
                desiredHeight = Math.Min(desiredHeight, area.Height);

                window.Width = desiredWidth;
                window.Height = desiredHeight;

                double desiredLeft, desiredTop;
                // Same rule as the overload above: centering on the owner happens only when it is
                // loaded and in the normal state.
                if (owner != null && owner.IsLoaded && owner.WindowState == WindowState.Normal)
                {
                    desiredLeft = owner.Left + (owner.ActualWidth - desiredWidth) / 2.0;
                    desiredTop = owner.Top + (owner.ActualHeight - desiredHeight) / 2.0;
                }
                else
                {
                    desiredLeft = area.Left + (area.Width - desiredWidth) / 2.0;
                    desiredTop = area.Top + (area.Height - desiredHeight) / 2.0;
                }

                // محدود کردن مختصات به حدود صفحه نمایش
                window.Left = Math.Max(area.Left, Math.Min(desiredLeft, area.Right - desiredWidth));
                // Clamps as in the overload above; since the size was already capped to the area,
                // the window fits.
                window.Top = Math.Max(area.Top, Math.Min(desiredTop, area.Bottom - desiredHeight));

                // برای نمایش مجدد پنجره
                window.Dispatcher.BeginInvoke(new Action(() => window.Opacity = 1), System.Windows.Threading.DispatcherPriority.Render);
            };
        }

    }

}
