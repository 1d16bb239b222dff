/*
 * Settings for a network-share target, with an optional user, password and domain; its retention
 * starts null.
 */
namespace Calritix.Backup.Shared.Storage;

public sealed class NetworkShareStorageOptions
{
    public string SharePath { get; set; } = string.Empty;

    public string? UserName { get; set; }

    public string? Password { get; set; }

    public string? Domain { get; set; }

    public StorageImmutabilityMode ImmutabilityMode { get; set; }

    public int? RetentionDays { get; set; }
}
