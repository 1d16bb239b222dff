/*
 * Default settings for storage targets, with SSL on and a 30-day object-lock retention.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Shared.Configuration;

public sealed class StorageTargetDefaultsOptions
{
    public bool UseSsl { get; set; } = true;
    public StorageImmutabilityMode ImmutabilityMode { get; set; }
    public int? ObjectLockRetentionDays { get; set; } = 30;
    public List<StorageProviderTransferDefaults> TransferByProvider { get; set; } = StorageProviderTransferDefaults.CreateDefaults();

    /// <summary>
    /// Falls back to a fresh TransferOptions when the provider has no entry; if a provider appears
    /// twice, the first entry wins.
    /// </summary>
    public TransferOptions GetTransferDefaults(StorageProviderKind provider) =>
        TransferByProvider.FirstOrDefault(item => item.Provider == provider)?.Transfer ?? new TransferOptions();
}
