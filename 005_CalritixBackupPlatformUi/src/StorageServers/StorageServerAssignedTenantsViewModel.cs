using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerAssignedTenantsViewModel : ViewModelBase
{
    public string ServerName { get; set; } = string.Empty;

    public string HeaderText => $"'{ServerName}' depolama sunucusuna atanmış kiracılar";

    public IReadOnlyList<StorageServerAssignedTenantRow> Tenants { get; set; } = Array.Empty<StorageServerAssignedTenantRow>();

    /// <summary>
    /// Tenants raises no change notice, so set it before the view binds.
    /// </summary>
    public bool HasTenants => Tenants.Count > 0;

    public bool HasNoTenants => !HasTenants;
}
