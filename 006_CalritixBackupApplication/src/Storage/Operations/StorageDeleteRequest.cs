/*
 * Identifies the single object to delete by its key within a target.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage.Operations;

public sealed record StorageDeleteRequest(
    StorageTargetOptions Target,
    string ObjectKey);
