/*
 * Two fixed palettes map the same twenty brush keys to #RRGGBB colour strings, one palette for
 * light themes and one for dark, so any key can be looked up in either palette.
 */
namespace Calritix.Backup.Shared.Ui;

/// <summary>
/// Both dictionaries are built once, when the class is first used, and are exposed only through a
/// read-only interface.
/// </summary>
public static class ThemeTokenPalette
{
    /// <summary>
    /// Keys must stay identical to Dark's, so a key added here needs a matching entry there. The
    /// indexer initializer overwrites a repeated key instead of throwing, so a duplicate would go
    /// unnoticed.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Light { get; } =
        new Dictionary<string, string>
        {
            ["AppBackgroundBrush"] = "#F5F5F5",
            ["ShellBackgroundBrush"] = "#F7F7F7",
            ["ShellForegroundBrush"] = "#242424",
            ["ShellMutedForegroundBrush"] = "#616161",
            ["ShellSelectedBackgroundBrush"] = "#EBEBEB",
            ["SurfaceBrush"] = "#FFFFFF",
            ["SurfaceAltBrush"] = "#FAFAFA",
            ["PrimaryTextBrush"] = "#1F1F1F",
            ["SecondaryTextBrush"] = "#616161",
            ["BorderBrush"] = "#E0E0E0",
            ["InputBorderBrush"] = "#A6A6A6",
            ["AccentBrush"] = "#0F6CBD",
            ["DangerBrush"] = "#C42B1C",
            ["SuccessBrush"] = "#0F7B3E",
            ["WarningBrush"] = "#9D5D00",
            ["DisabledForegroundBrush"] = "#9A9A9A",
            ["DisabledBackgroundBrush"] = "#F0F0F0",
            ["HeaderBackgroundBrush"] = "#F7F7F7",
            ["DialogBackgroundBrush"] = "#FFFFFF",
            ["InfoBrush"] = "#0F6CBD"
        };

    /// <summary>
    /// Accent and Info keep the light value #0F6CBD. As in Light, HeaderBackground repeats
    /// ShellBackground and DialogBackground repeats Surface.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Dark { get; } =
        new Dictionary<string, string>
        {
            ["AppBackgroundBrush"] = "#111111",
            ["ShellBackgroundBrush"] = "#1F1F1F",
            ["ShellForegroundBrush"] = "#F5F5F5",
            ["ShellMutedForegroundBrush"] = "#A6A6A6",
            ["ShellSelectedBackgroundBrush"] = "#2D2D2D",
            ["SurfaceBrush"] = "#1A1A1A",
            ["SurfaceAltBrush"] = "#242424",
            ["PrimaryTextBrush"] = "#F5F5F5",
            ["SecondaryTextBrush"] = "#C8C8C8",
            ["BorderBrush"] = "#3A3A3A",
            ["InputBorderBrush"] = "#5C5C5C",
            ["AccentBrush"] = "#0F6CBD",
            ["DangerBrush"] = "#F1707B",
            ["SuccessBrush"] = "#54B054",
            ["WarningBrush"] = "#E0A030",
            ["DisabledForegroundBrush"] = "#777777",
            ["DisabledBackgroundBrush"] = "#2A2A2A",
            ["HeaderBackgroundBrush"] = "#1F1F1F",
            ["DialogBackgroundBrush"] = "#1A1A1A",
            ["InfoBrush"] = "#0F6CBD"
        };
}
