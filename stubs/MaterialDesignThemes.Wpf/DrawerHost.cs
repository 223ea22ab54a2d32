// Stand-in for the MaterialDesignThemes package (not served here): only what Lantavia uses.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Shows Content, and while IsLeftDrawerOpen is true, LeftDrawerContent on a card along the
/// left side over a dimmed Content; clicking the dimmed part closes the drawer.
/// </summary>
[TemplatePart(Name = OverlayPartName, Type = typeof(Border))]
[TemplatePart(Name = DrawerPartName, Type = typeof(Border))]
public class DrawerHost : ContentControl
{
    private const string OverlayPartName = "PART_Overlay";
    private const string DrawerPartName = "PART_LeftDrawer";

    public static readonly DependencyProperty IsLeftDrawerOpenProperty = DependencyProperty.Register(
        nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty LeftDrawerContentProperty = DependencyProperty.Register(
        nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost),
        new FrameworkPropertyMetadata(null));

    private Border overlay;

    static DrawerHost()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        // This stub builds its template in code and only shows or hides one left drawer at once,
        // whereas the library's DrawerHost also has right, top and bottom drawers and slides them
        // in and out with an animation.
        TemplateProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(CreateTemplate()));
    }

    public bool IsLeftDrawerOpen
    {
        get => (bool)GetValue(IsLeftDrawerOpenProperty);
        set => SetValue(IsLeftDrawerOpenProperty, value);
    }

    public object LeftDrawerContent
    {
        get => GetValue(LeftDrawerContentProperty);
        set => SetValue(LeftDrawerContentProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (overlay != null)
        {
            overlay.MouseLeftButtonDown -= OnOverlayMouseLeftButtonDown;
        }

        overlay = GetTemplateChild(OverlayPartName) as Border;
        if (overlay != null)
        {
            overlay.MouseLeftButtonDown += OnOverlayMouseLeftButtonDown;
        }

        TemplateParts.UseCardBackground(this, GetTemplateChild(DrawerPartName) as Border);
    }

    private void OnOverlayMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        SetCurrentValue(IsLeftDrawerOpenProperty, false);
        e.Handled = true;
    }

    private static ControlTemplate CreateTemplate()
    {
        FrameworkElementFactory overlay = TemplateParts.Overlay(OverlayPartName, 0x40);
        TemplateParts.VisibleWhen(overlay, IsLeftDrawerOpenProperty);

        var drawer = new FrameworkElementFactory(typeof(Border), DrawerPartName);
        drawer.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
        drawer.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
        drawer.AppendChild(TemplateParts.Presenter(LeftDrawerContentProperty));
        TemplateParts.VisibleWhen(drawer, IsLeftDrawerOpenProperty);

        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(TemplateParts.MainPresenter());
        root.AppendChild(overlay);
        root.AppendChild(drawer);

        var template = new ControlTemplate(typeof(DrawerHost)) { VisualTree = root };
        template.Seal();
        return template;
    }
}
