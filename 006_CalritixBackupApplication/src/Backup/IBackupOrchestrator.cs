/*
 * Contract that runs one backup request end to end and returns its BackupRunResult. Upload
 * progress goes to the optional IProgress sink, and the token carries cancellation.
 */
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Backup;

public interface IBackupOrchestrator
{
    Task<BackupRunResult> RunAsync(BackupRunRequest request, IProgress<BackupUploadProgress>? progress = null, CancellationToken cancellationToken = default);
}
