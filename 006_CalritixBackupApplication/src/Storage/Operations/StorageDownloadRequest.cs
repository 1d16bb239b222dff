/*
 * Names an object to save to a file path; overwriting stays off unless requested.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage.Operations;

public sealed record StorageDownloadRequest(
    StorageTargetOptions Target,
    string ObjectKey,
    string DestinationFilePath,
    bool Overwrite = false);
