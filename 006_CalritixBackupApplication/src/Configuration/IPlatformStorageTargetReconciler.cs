/*
 * Contract that reconciles storage targets using the claims of an activation license from the
 * platform's common library. Its only inputs are those claims and a cancellation token.
 */
using Calritix.Backup.Application.Backup.Jobs;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Notifications;
using Calritix.Backup.Shared.Platform;
using Calritix.Backup.Shared.History;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Configuration;

public interface IPlatformStorageTargetReconciler
{
    Task ReconcileAsync(Calritix.Platform.Common.Activation.ActivationLicenseClaims claims, CancellationToken cancellationToken = default);
}
