/*
 * Sealed positional records group provisioning settings by area: general platform and update
 * options, SMTP email, SMS and object storage. Instances compare by value and change only through
 * with-expressions.
 */
namespace Calritix.Backup.Application.Provisioning;

/// <summary>
/// BackupRetentionHoldDays is the only parameter here with a default, so callers may omit it and
/// get 30.
/// </summary>
public sealed record ProvisioningGeneralSettings(
    string PlatformApiBaseUrl,
    string PlatformApiKey,
    string ActivationPublicKeyPem,
    string KillSwitchPolicy,
    int KillSwitchMaxConsecutiveFailuresBeforeStop,
    string VelopackUpdateFeedUrl,
    string ProductCode,
    string ProductVersion,
    int BackupRetentionHoldDays = 30);

public sealed record ProvisioningEmailSettings(
    bool Enabled,
    string SmtpHost,
    int SmtpPort,
    bool UseSsl,
    string Username,
    string Password,
    string From);

public sealed record ProvisioningSmsSettings(
    bool Enabled,
    string ApiKey,
    string SenderName);

public sealed record ProvisioningStorageSettings(
    bool Enabled,
    string BucketName,
    string Endpoint,
    string AccessKey,
    string SecretKey,
    bool UseSsl,
    int ChunkedUploadThresholdMb,
    int MultipartChunkSizeMb,
    int ParallelUploadCount);
