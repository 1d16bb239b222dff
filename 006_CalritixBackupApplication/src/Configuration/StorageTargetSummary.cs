/*
 * Summary of one storage target's identity, provider, location, parallelism limit, immutability
 * and management flags.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Configuration;

public sealed record StorageTargetSummary(
    string Id,
    string Name,
    bool IsEnabled,
    StorageProviderKind Provider,
    string Location,
    bool HasImmutability,
    int MaxParallelism,
    bool IsProvisioningManaged,
    bool IsPlatformManaged);
