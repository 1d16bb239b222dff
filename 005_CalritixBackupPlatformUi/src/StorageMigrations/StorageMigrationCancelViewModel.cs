/*
 * Builds the header of the migration cancel dialog from a tenant title and a product name, both
 * empty at the start.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageMigrations;

public sealed class StorageMigrationCancelViewModel : ViewModelBase
{
    private string tenantTitle = string.Empty;

    public string TenantTitle
    {
        get => tenantTitle;
        set
        {
            // HeaderText is announced only on a real change. For example, tenant "T1" and product
            // "P1" give "'T1 - P1' …".
            if (SetProperty(ref tenantTitle, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    private string productName = string.Empty;

    public string ProductName
    {
        get => productName;
        set
        {
            if (SetProperty(ref productName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>
    /// Computed when read; re-announced when either title changes.
    /// </summary>
    public string HeaderText =>
        $"'{TenantTitle} - {ProductName}' taşıma işini iptal etmek üzeresiniz";
}
