/*
 * Supplies the header text for the storage server delete confirmation. HeaderText is rebuilt from
 * ServerName and announced whenever ServerName changes.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerDeleteViewModel : ViewModelBase
{
    private string serverName = string.Empty;

    public string ServerName
    {
        get => serverName;
        set
        {
            if (SetProperty(ref serverName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    public string HeaderText => $"'{ServerName}' depolama sunucusunu KALICI olarak silmek üzeresiniz";
}
