// Stand-in for the MaterialDesignThemes package (not served here): only what Lantavia uses.
//
// SetTheme puts these SolidColorBrush keys (strings) into Application.Current.Resources;
// use them in XAML as {DynamicResource KEY}. App.xaml should define the Light values itself
// under the same keys so that they exist before SetTheme is first called.
//
//   key                            use                           Light       Dark
//   MaterialDesignPaper            window / page background      #FFFAFAFA   #FF303030
//   MaterialDesignBody             main text (foreground)        #DD000000   #DDFFFFFF
//   MaterialDesignBodyLight        secondary text                #89000000   #89FFFFFF
//   MaterialDesignCardBackground   cards, drawers, dialogs       #FFFFFFFF   #FF424242
//   MaterialDesignToolBarBackground  tool bars, headers          #FFF5F5F5   #FF212121
//   MaterialDesignDivider          lines, borders                #1F000000   #1FFFFFFF

using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace MaterialDesignThemes.Wpf;

public class PaletteHelper
{
    private static readonly (string Key, string Light, string Dark)[] Brushes =
    [
        ("MaterialDesignPaper", "#FFFAFAFA", "#FF303030"),
        ("MaterialDesignBody", "#DD000000", "#DDFFFFFF"),
        ("MaterialDesignBodyLight", "#89000000", "#89FFFFFF"),
        ("MaterialDesignCardBackground", "#FFFFFFFF", "#FF424242"),
        ("MaterialDesignToolBarBackground", "#FFF5F5F5", "#FF212121"),
        ("MaterialDesignDivider", "#1F000000", "#1FFFFFFF")
    ];

    private static BaseTheme currentBase = BaseTheme.Light;

    /// <summary>Returns a copy of the theme last set (Light until SetTheme is called).</summary>
    public Theme GetTheme()
    {
        return new Theme { Base = currentBase };
    }

    /// <summary>Sets the light or dark brushes in Application.Current.Resources.</summary>
    public void SetTheme(Theme theme)
    {
        ArgumentNullException.ThrowIfNull(theme);
        currentBase = theme.Base;

        ResourceDictionary resources = Application.Current?.Resources;
        if (resources == null)
        {
            return;
        }

        bool dark = theme.Base == BaseTheme.Dark || (theme.Base == BaseTheme.Inherit && WindowsUsesDarkMode());
        foreach ((string key, string light, string darkColor) in Brushes)
        {
            var color = (Color)ColorConverter.ConvertFromString(dark ? darkColor : light);
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            resources[key] = brush;
        }
    }

    private static bool WindowsUsesDarkMode()
    {
        try
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            return key?.GetValue("AppsUseLightTheme") is int value && value == 0;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
