/*
 * Contract that gets a cloud recovery offer, optionally forcing a fresh check. It can then apply
 * the offer to settings, history or both.
 */
using Calritix.Backup.Application.ServiceControl;

namespace Calritix.Backup.Application.Recovery;

public interface ICloudRecoveryService
{
    Task<CloudRecoveryOffer> GetOfferAsync(bool forceCheck = false, CancellationToken cancellationToken = default);

    Task<BackupServiceCommandResult> ApplyAsync(bool applySettings, bool applyHistory, CancellationToken cancellationToken = default);
}
