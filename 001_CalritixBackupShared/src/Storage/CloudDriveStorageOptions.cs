/*
 * Settings for a cloud-drive target: app credentials, a destination folder given by id and by
 * path, and cached access and refresh tokens with their UTC expiry.
 */
namespace Calritix.Backup.Shared.Storage;

public sealed class CloudDriveStorageOptions
{
    public string? TenantId { get; set; }

    public string? ClientId { get; set; }

    public string? ClientSecret { get; set; }

    public string RootFolderId { get; set; } = string.Empty;

    public string FolderPath { get; set; } = string.Empty;

    public string? AccountLabel { get; set; }

    public string? AccessToken { get; set; }

    public string? RefreshToken { get; set; }

    public DateTimeOffset? TokenExpiresAtUtc { get; set; }
}
