using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Configuration;

/// <summary>
/// Full description of one storage target — every credential, every per-provider field, every transfer and
/// immutability toggle.
///
/// Sensitive values (passwords, secret keys, refresh tokens) are carried in the clear so the operator can
/// verify what’s saved.
/// </summary>
public sealed record StorageTargetDetail(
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
    bool UseGeneralTransferSettings,
    int MultipartSizeMegabytes,
    int RetryCount,
    int RetryDelaySeconds,
    int TimeoutSeconds,
    bool UseChunkedUpload = true,
    string ObjectKeyTemplate = "{sourceCategory}/{sourceName}/{yyyy}-{MM}-{dd}_{runId}/{fileName}",
    bool ObjectKeyUseTenantPartition = false,
    string ObjectKeyTenantId = "",
    string ObjectKeyApplicationSegment = "chrono-backup");
