// Stand-in for the MaterialDesignThemes package (not served here): only what Lantavia uses.

using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Shows Content, and while IsOpen is true, DialogContent on a card centred over a dimmed
/// Content (the dimmed part takes the clicks, so Content cannot be used meanwhile).
/// </summary>
[TemplatePart(Name = CardPartName, Type = typeof(Border))]
public class DialogHost : ContentControl
{
    private const string CardPartName = "PART_DialogCard";

    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(DialogHost),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
        nameof(DialogContent), typeof(object), typeof(DialogHost),
        new FrameworkPropertyMetadata(null));

    static DialogHost()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        TemplateProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(CreateTemplate()));
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public object DialogContent
    {
        get => GetValue(DialogContentProperty);
        set => SetValue(DialogContentProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        TemplateParts.UseCardBackground(this, GetTemplateChild(CardPartName) as Border);
    }

    private static ControlTemplate CreateTemplate()
    {
        var card = new FrameworkElementFactory(typeof(Border), CardPartName);
        card.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        card.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        card.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        card.AppendChild(TemplateParts.Presenter(DialogContentProperty));

        FrameworkElementFactory overlay = TemplateParts.Overlay(null, 0x80);
        TemplateParts.VisibleWhen(overlay, IsOpenProperty);
        overlay.AppendChild(card);

        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(TemplateParts.MainPresenter());
        root.AppendChild(overlay);

        var template = new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
        template.Seal();
        return template;
    }
}
