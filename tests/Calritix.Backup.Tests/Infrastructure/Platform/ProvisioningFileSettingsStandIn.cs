// Stand-in for the console's provisioning settings types, which issue #14 writes in
// 005_CalritixBackupPlatformUi/src/Provisioning (same names and members, as PlatformSettingsViewModel
// builds them). Replace this file by linking those files once they exist.
namespace Calritix.Backup.Platform.Ui.Provisioning;

public sealed class ProvisioningFileSettings
{
    public ProvisioningGeneralSettings General { get; set; } = new();
    public ProvisioningEmailSettings Email { get; set; } = new();
    public ProvisioningStorageSettings Storage { get; set; } = new();
    public ProvisioningSmsSettings Sms { get; set; } = new();
    public ProvisioningWhatsAppSettings WhatsApp { get; set; } = new();
}

public sealed class ProvisioningGeneralSettings
{
    public string PlatformApiBaseUrl { get; set; } = string.Empty;
    public string PlatformApiKey { get; set; } = string.Empty;
    public string ActivationPublicKeyPem { get; set; } = string.Empty;
    public string KillSwitchPolicy { get; set; } = string.Empty;
    public int KillSwitchMaxConsecutiveFailuresBeforeStop { get; set; }
    public string VelopackUpdateFeedUrl { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
    public string ProductVersion { get; set; } = string.Empty;
    public int BackupRetentionHoldDays { get; set; } = 30;
}

public sealed class ProvisioningEmailSettings
{
    public bool Enabled { get; set; }
    public string SmtpHost { get; set; } = string.Empty;
    public int SmtpPort { get; set; }
    public bool UseSsl { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string From { get; set; } = string.Empty;
}

public sealed class ProvisioningStorageSettings
{
    public bool Enabled { get; set; }
    public string BucketName { get; set; } = string.Empty;
    public string Endpoint { get; set; } = string.Empty;
    public string AccessKey { get; set; } = string.Empty;
    public string SecretKey { get; set; } = string.Empty;
    public bool UseSsl { get; set; }
    public int ChunkedUploadThresholdMb { get; set; }
    public int MultipartChunkSizeMb { get; set; }
    public int ParallelUploadCount { get; set; }
}

public sealed class ProvisioningSmsSettings
{
    public bool Enabled { get; set; }
    public string ApiKey { get; set; } = string.Empty;
    public string SenderName { get; set; } = string.Empty;
}
