// Stand-in for Syncfusion.SfSkinManager (Syncfusion.SfSkinManager.WPF), which no registry serves
// here. SetTheme records the theme on the element as an attached value and paints nothing; the
// console's colours come from its own resource tokens (WindowThemeManager).
using System.Windows;

namespace Syncfusion.SfSkinManager;

/// <summary>
/// Names a skin, e.g. "Windows11Light" or "Windows11Dark".
/// </summary>
public class Theme
{
    public Theme(string themeName)
    {
        ThemeName = themeName;
    }

    public string ThemeName { get; }
}

/// <summary>
/// Applies a <see cref="Theme"/> to an element through the attached Theme property.
/// </summary>
public static class SfSkinManager
{
    public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached(
        "Theme",
        typeof(Theme),
        typeof(SfSkinManager),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static void SetTheme(DependencyObject obj, Theme value) => obj.SetValue(ThemeProperty, value);

    public static Theme? GetTheme(DependencyObject obj) => (Theme?)obj.GetValue(ThemeProperty);
}
