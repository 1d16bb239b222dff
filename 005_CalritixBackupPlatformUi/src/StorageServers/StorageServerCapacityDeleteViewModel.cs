/*
 * Holds the text for confirming removal of a server's latest capacity increase. Unlike the edit
 * view model, PreviousCapacityDisplay arrives preformatted from the caller, and changing
 * ServerName re-announces HeaderText.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerCapacityDeleteViewModel : ViewModelBase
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

    private string previousCapacityDisplay = string.Empty;

    public string PreviousCapacityDisplay
    {
        get => previousCapacityDisplay;
        set => SetProperty(ref previousCapacityDisplay, value);
    }

    public string HeaderText => $"'{ServerName}' sunucusunun en son kapasite artırımını geri almak üzeresiniz";
}
