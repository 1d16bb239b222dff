/*
 * Lists a target's objects; Prefix defaults to empty and may be null.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage.Operations;

public sealed record StorageListRequest(
    StorageTargetOptions Target,
    string? Prefix = "");
