/*
 * Switches windows between the Syncfusion Windows11Light and Windows11Dark skins, and rewrites
 * application brush resources from a shared palette so the custom tokens match the skin. ThemeMode
 * and IsDarkTheme are the shared state. Every public apply path sets them first, then refreshes
 * the brushes, then skins the windows. ApplySavedAsync restores the saved mode, and ToggleAsync
 * flips the mode and saves it. ApplyLight changes only the given window's skin and saves nothing.
 */
using Calritix.Backup.Shared.Ui;
using Syncfusion.SfSkinManager;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace Calritix.Backup.Platform.Ui.Shell;

public sealed class WindowThemeManager
{
    private const string LightThemeName = "Windows11Light";
    private const string DarkThemeName = "Windows11Dark";

    private readonly ThemePreferenceStore preferenceStore;

    public WindowThemeManager(ThemePreferenceStore preferenceStore)
    {
        this.preferenceStore = preferenceStore;
    }

    /// <summary>
    /// Set from ThemeMode in ApplySavedAsync and ToggleAsync, where any mode other than Dark counts
    /// as light.
    /// </summary>
    public bool IsDarkTheme { get; private set; }

    public UiThemeMode ThemeMode { get; private set; }

    public void ApplyLight(Window window)
    {
        ThemeMode = UiThemeMode.Light;
        IsDarkTheme = false;
        ApplyResourceTokens();
        ApplyCurrent(window);
    }

    /// <summary>
    /// Reads IsDarkTheme but leaves the brushes alone, so it suits a new window such as a dialog
    /// once a theme is already active.
    /// </summary>
    public void ApplyCurrent(Window window)
    {
        SfSkinManager.SetTheme(
            window,
            new Theme(IsDarkTheme ? DarkThemeName : LightThemeName));
    }

    public async Task ApplySavedAsync(
        Window window,
        CancellationToken cancellationToken = default)
    {
        try
        {
            ThemeMode = await preferenceStore
                .LoadAsync(cancellationToken)
                .ConfigureAwait(true);
        }
        catch (Exception)
        {
            // Any load failure, cancellation included, falls back to light without rethrowing.
            ThemeMode = UiThemeMode.Light;
        }

        IsDarkTheme = ThemeMode == UiThemeMode.Dark;
        ApplyResourceTokens();
        ApplyCurrent(window);
        ApplyToOpenWindows();
    }

    public async Task ToggleAsync(
        Window window,
        CancellationToken cancellationToken = default)
    {
        // The flip is based on IsDarkTheme, so from any non-dark mode the next mode is Dark.
        ThemeMode = IsDarkTheme
            ? UiThemeMode.Light
            : UiThemeMode.Dark;

        IsDarkTheme = ThemeMode == UiThemeMode.Dark;
        ApplyResourceTokens();
        ApplyCurrent(window);
        ApplyToOpenWindows();

        // The visual change comes before saving, so if the save fails or is cancelled the new
        // theme stays on screen and the exception reaches the caller.
        await preferenceStore
            .SaveAsync(ThemeMode, cancellationToken)
            .ConfigureAwait(true);
    }

    public void Toggle(Window window)
    {
        // The returned task is discarded, so an exception from the save is never observed here.
        _ = ToggleAsync(window);
    }

    private void ApplyToOpenWindows()
    {
        foreach (Window window in System.Windows.Application.Current.Windows)
        {
            ApplyCurrent(window);
        }
    }

    private void ApplyResourceTokens()
    {
        // With no running Application there is no resource dictionary to write to.
        if (System.Windows.Application.Current is null)
        {
            return;
        }

        IReadOnlyDictionary<string, string> palette = IsDarkTheme
            ? Calritix.Backup.Shared.Ui.ThemeTokenPalette.Dark
            : Calritix.Backup.Shared.Ui.ThemeTokenPalette.Light;

        foreach (KeyValuePair<string, string> token in palette)
        {
            SetBrush(token.Key, token.Value);
        }
    }

    private static void SetBrush(string key, string color)
    {
        // Colour strings must be in a form ColorConverter accepts, such as "#FF202020", and any
        // other string throws. A new brush object is stored each time, so DynamicResource users
        // update and StaticResource users keep the old brush.
        System.Windows.Application.Current!.Resources[key] = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString(color)!);
    }
}
