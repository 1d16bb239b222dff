using System.Reflection;

namespace Calritix.Backup.Platform.Ui.Shell;

public sealed class ApplicationVersionProvider
{
    public string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";

    public string DisplayVersion => "Version " + Version;
}
