using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageMigrations;

public sealed class StorageMigrationCancelViewModel : ViewModelBase
{
    public string TenantTitle { get; set; } = string.Empty;

    public string ProductName { get; set; } = string.Empty;

    /// <summary>
    /// Computed when read and never raises a change notification, so both titles must be set before
    /// the dialog is shown.
    /// </summary>
    public string HeaderText =>
        $"'{TenantTitle} - {ProductName}' taşıma işini iptal etmek üzeresiniz";
}
