using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerCapacityDeleteViewModel : ViewModelBase
{
    public string ServerName { get; set; } = string.Empty;

    public string PreviousCapacityDisplay { get; set; } = string.Empty;

    /// <summary>
    /// Only the most recent increase can be undone.
    /// </summary>
    public string HeaderText => $"'{ServerName}' sunucusunun en son kapasite artırımını geri almak üzeresiniz";
}
