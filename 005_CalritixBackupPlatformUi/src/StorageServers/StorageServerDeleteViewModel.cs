using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

/// <summary>
/// Holds only the server name for the confirmation text of a permanent delete.
/// </summary>
public sealed class StorageServerDeleteViewModel : ViewModelBase
{
    public string ServerName { get; set; } = string.Empty;

    public string HeaderText => $"'{ServerName}' depolama sunucusunu KALICI olarak silmek üzeresiniz";
}
