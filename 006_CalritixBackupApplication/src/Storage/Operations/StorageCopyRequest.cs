/*
 * Names a source object and a destination object, each within its own target.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage.Operations;

public sealed record StorageCopyRequest(
    StorageTargetOptions Source,
    string SourceObjectKey,
    StorageTargetOptions Destination,
    string DestinationObjectKey);
