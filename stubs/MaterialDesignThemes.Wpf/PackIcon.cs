// Stand-in for the MaterialDesignThemes package (not served here): only what Lantavia uses.

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Shows a short text glyph for its Kind (the capitals of the kind's name, e.g. "ME" for
/// MicrosoftExcel), scaled to fill Width x Height (16 x 16 by default) in the Foreground colour.
/// </summary>
public class PackIcon : Control
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
        new FrameworkPropertyMetadata(default(PackIconKind), FrameworkPropertyMetadataOptions.AffectsRender));

    static PackIcon()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        TemplateProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(CreateTemplate()));
        WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        FocusableProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(false));
        IsTabStopProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(false));
    }

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    /// <summary>
    /// This stub draws the Kind as up to two capital letters of the enum name, shown as bold text,
    /// whereas the library's PackIcon draws a vector path for each kind.
    /// </summary>
    private static ControlTemplate CreateTemplate()
    {
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
        text.SetValue(TextBlock.FlowDirectionProperty, FlowDirection.LeftToRight);
        text.SetBinding(TextBlock.TextProperty, new Binding(nameof(Kind))
        {
            RelativeSource = RelativeSource.TemplatedParent,
            Converter = new KindToGlyphConverter()
        });

        var box = new FrameworkElementFactory(typeof(Viewbox));
        box.SetValue(Viewbox.StretchProperty, Stretch.Uniform);
        box.AppendChild(text);

        var template = new ControlTemplate(typeof(PackIcon)) { VisualTree = box };
        template.Seal();
        return template;
    }

    private sealed class KindToGlyphConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string name = value is PackIconKind kind ? kind.ToString() : string.Empty;
            string capitals = new string(name.Where(char.IsUpper).Take(2).ToArray());
            return capitals.Length > 0 ? capitals : name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
