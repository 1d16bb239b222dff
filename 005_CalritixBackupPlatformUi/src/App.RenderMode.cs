using Calritix.Backup.Platform.Ui.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Syncfusion.Licensing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Velopack;

namespace Calritix.Backup.Platform.Ui;

/// <summary>
/// Switches WPF to software rendering for the whole process at module load.
/// </summary>
internal static class RenderModeBootstrap
{
    /// <summary>
    /// A module initializer runs before any code in this assembly, so the render mode is set before
    /// the first window or visual is created; setting it later would leave already-rendered content
    /// on the earlier mode.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Initialize() => RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
}

/// <summary>
/// Application entry point for the Calritix Backup desktop UI.
/// </summary>
public partial class App : System.Windows.Application
{
}
