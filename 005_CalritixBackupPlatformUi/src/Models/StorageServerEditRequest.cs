/*
 * Mutable form data for creating or editing a storage server's connection, credentials and
 * capacity; UseSsl starts as true.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class StorageServerEditRequest
{
    public string Name { get; set; } = string.Empty;

    public string? Region { get; set; }

    public Guid? RegionId { get; set; }

    public string Endpoint { get; set; } = string.Empty;

    public string AccessKey { get; set; } = string.Empty;

    public string SecretKey { get; set; } = string.Empty;

    public long TotalCapacityBytes { get; set; }

    public bool UseSsl { get; set; } = true;

    /// <summary>
    /// Null carries no threshold value for this server.
    /// </summary>
    public double? WarningThresholdPercentageOverride { get; set; }
}
