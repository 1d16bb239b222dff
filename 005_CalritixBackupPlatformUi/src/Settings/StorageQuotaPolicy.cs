namespace Calritix.Backup.Platform.Ui.Settings;

/// <summary>Kota doldukça politika: Warn = uyarı, Block = upload reddi.</summary>
public enum StorageQuotaPolicy
{
    /// <summary>
    /// The default enum value is 0, so an unset policy means Warn.
    /// </summary>
    Warn = 0,
    Block = 1,
}
