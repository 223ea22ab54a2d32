// Stand-in for the MaterialDesignThemes package (not served here): only what Lantavia uses.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>Small helpers that build the code-made templates of DrawerHost and DialogHost.</summary>
internal static class TemplateParts
{
    private static readonly BooleanToVisibilityConverter BoolToVisibility = new();

    /// <summary>A ContentPresenter that shows the templated parent's property <paramref name="source"/>.</summary>
    public static FrameworkElementFactory Presenter(DependencyProperty source)
    {
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetBinding(ContentPresenter.ContentProperty, FromParent(source));
        return presenter;
    }

    /// <summary>A ContentPresenter for the templated ContentControl's own Content (with its template and format).</summary>
    public static FrameworkElementFactory MainPresenter()
    {
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetBinding(ContentPresenter.ContentProperty, FromParent(ContentControl.ContentProperty));
        presenter.SetBinding(ContentPresenter.ContentTemplateProperty, FromParent(ContentControl.ContentTemplateProperty));
        presenter.SetBinding(ContentPresenter.ContentTemplateSelectorProperty, FromParent(ContentControl.ContentTemplateSelectorProperty));
        presenter.SetBinding(ContentPresenter.ContentStringFormatProperty, FromParent(ContentControl.ContentStringFormatProperty));
        return presenter;
    }

    /// <summary>Makes <paramref name="part"/> visible only while the templated parent's bool <paramref name="flag"/> is true.</summary>
    public static void VisibleWhen(FrameworkElementFactory part, DependencyProperty flag)
    {
        part.SetBinding(UIElement.VisibilityProperty, new Binding(flag.Name)
        {
            RelativeSource = RelativeSource.TemplatedParent,
            Converter = BoolToVisibility
        });
    }

    public static Binding FromParent(DependencyProperty source)
    {
        return new Binding(source.Name) { RelativeSource = RelativeSource.TemplatedParent };
    }

    /// <summary>A see-through dark layer that covers the host.</summary>
    public static FrameworkElementFactory Overlay(string name, byte alpha)
    {
        var dim = new SolidColorBrush(Color.FromArgb(alpha, 0, 0, 0));
        dim.Freeze();
        var overlay = new FrameworkElementFactory(typeof(Border), name);
        overlay.SetValue(Border.BackgroundProperty, dim);
        return overlay;
    }

    /// <summary>
    /// Gives a card part the MaterialDesignCardBackground brush (following theme changes),
    /// or plain white if the application does not define that key.
    /// </summary>
    public static void UseCardBackground(FrameworkElement host, Border card)
    {
        if (card == null)
        {
            return;
        }

        const string key = "MaterialDesignCardBackground";
        if (host.TryFindResource(key) is Brush)
        {
            card.SetResourceReference(Border.BackgroundProperty, key);
        }
        else
        {
            card.Background = Brushes.White;
        }
    }
}
