using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.TenantMachines;

/// <summary>
/// This carries only display text; unlike tenant removal, nothing has to be retyped.
/// </summary>
public sealed class TenantMachineDeleteViewModel : ViewModelBase
{
    private string machineName = string.Empty;

    /// <summary>
    /// Set by the caller after the dialog is built, so the header is re-announced with it.
    /// </summary>
    public string MachineName
    {
        get => machineName;
        set
        {
            if (SetProperty(ref machineName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    public string HeaderText => $"'{MachineName}' makinesini KALICI olarak silmek üzeresiniz";
}
