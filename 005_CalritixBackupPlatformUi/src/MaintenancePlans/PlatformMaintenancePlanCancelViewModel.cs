using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.MaintenancePlans;

public sealed class PlatformMaintenancePlanCancelViewModel : ViewModelBase
{
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// HeaderText is not re-announced when Title changes, so set Title before the dialog is shown.
    /// </summary>
    public string HeaderText => $"'{Title}' bakım planını iptal etmek üzeresiniz";
}
