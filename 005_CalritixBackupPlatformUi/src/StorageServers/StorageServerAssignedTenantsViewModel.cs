/*
 * Backs the assigned-tenants dialog: ServerName feeds a Turkish header line, and Tenants holds the
 * rows shown. Each setter notifies its own property through SetProperty. Only when the value
 * actually changed does it also re-announce the derived properties that read it.
 */
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerAssignedTenantsViewModel : ViewModelBase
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

    public string HeaderText => $"'{ServerName}' depolama sunucusuna atanmış kiracılar";

    /// <summary>
    /// Starts as an empty array, so HasTenants sees a Count of 0 before any rows arrive.
    /// </summary>
    private IReadOnlyList<StorageServerAssignedTenantRow> tenants = Array.Empty<StorageServerAssignedTenantRow>();

    public IReadOnlyList<StorageServerAssignedTenantRow> Tenants
    {
        get => tenants;
        set
        {
            if (SetProperty(ref tenants, value))
            {
                OnPropertyChanged(nameof(HasTenants));
                OnPropertyChanged(nameof(HasNoTenants));
            }
        }
    }

    /// <summary>
    /// Re-announced when Tenants is replaced.
    /// </summary>
    public bool HasTenants => Tenants.Count > 0;

    public bool HasNoTenants => !HasTenants;
}
