// Stand-in for the MaterialDesignThemes package (not served here): only what Lantavia uses.

namespace MaterialDesignThemes.Wpf;

/// <summary>A theme: here only its base (light or dark). Apply it with PaletteHelper.SetTheme.</summary>
public class Theme
{
    public BaseTheme Base { get; set; } = BaseTheme.Light;
}

public static class ThemeExtensions
{
    public static void SetBaseTheme(this Theme theme, BaseTheme baseTheme)
    {
        ArgumentNullException.ThrowIfNull(theme);
        theme.Base = baseTheme;
    }
}
