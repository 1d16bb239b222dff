using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.TenantMachines;

/// <summary>
/// This carries only display text; unlike tenant removal, nothing has to be retyped.
/// </summary>
public sealed class TenantMachineDeleteViewModel : ViewModelBase
{
    public string MachineName { get; set; } = string.Empty;

    public string HeaderText => $"'{MachineName}' makinesini KALICI olarak silmek üzeresiniz";
}
