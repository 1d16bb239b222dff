/*
 * Holds, as one positional record, every setting a storage target can carry: its identity and
 * enabled flag, the provider kind, then separate field groups for a local directory, a network
 * share, bucket-style endpoints, Azure blob storage and cloud folders with client credentials and
 * tokens, plus transfer and object-key options.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Configuration;

/// <summary>
/// Only the last twelve parameters have defaults, so callers must pass every earlier field, even
/// ones the chosen Provider may not use. Properties are init-only, and equality compares every
/// field by value.
/// </summary>
public sealed record SaveStorageTargetRequest(
    string Id,
    string Name,
    bool IsEnabled,
    StorageProviderKind Provider,
    string LocalDirectoryPath,
    string NetworkSharePath,
    string NetworkUserName,
    string NetworkPassword,
    string NetworkDomain,
    string ServiceUrl,
    string Region,
    string BucketName,
    string Prefix,
    string AccessKeyId,
    string SecretAccessKey,
    bool UseSsl,
    bool ForcePathStyle,
    int MaxParallelism,
    StorageImmutabilityMode ImmutabilityMode,
    int? ObjectLockRetentionDays,
    string AzureAccountName,
    string AzureAccountKey,
    string AzureContainerName,
    string AzureBlobPrefix,
    string CloudRootFolderId,
    string CloudFolderPath,
    string CloudAccountLabel,
    string CloudClientId,
    string CloudClientSecret,
    string CloudTenantId,
    string CloudRefreshToken,
    DateTimeOffset? CloudTokenExpiresAtUtc,
    bool UseGeneralTransferSettings = true,
    int MultipartSizeMegabytes = 64,
    int RetryCount = 5,
    int RetryDelaySeconds = 10,
    int TimeoutSeconds = 300,
    bool UseChunkedUpload = true,
    string ObjectKeyTemplate = "{sourceCategory}/{sourceName}/{yyyy}-{MM}-{dd}_{runId}/{fileName}",
    bool ObjectKeyUseTenantPartition = false,
    string ObjectKeyTenantId = "",
    string ObjectKeyApplicationSegment = "chrono-backup");
