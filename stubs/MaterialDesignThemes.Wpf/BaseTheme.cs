// Stand-in for the MaterialDesignThemes package (not served here): only what Lantavia uses.

namespace MaterialDesignThemes.Wpf;

/// <summary>Light or dark; Inherit follows the Windows app mode.</summary>
public enum BaseTheme
{
    Inherit,
    Light,
    Dark
}
