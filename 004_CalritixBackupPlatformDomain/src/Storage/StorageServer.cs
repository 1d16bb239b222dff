/*
 * Holds the connection settings, total capacity, warning-threshold override, region and active
 * flag of one object storage server, and Register creates it active with no override or
 * maintenance time. Capacity rises through IncreaseCapacity, which returns a
 * StorageServerCapacityChange record. That record can later be handed to
 * EditLatestCapacityIncrease or RemoveLatestCapacityIncrease, which accept it only while its
 * NewCapacityBytes equals the current total. ChangeStatus likewise returns a
 * StorageServerStatusChange describing the flip it made.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Regions;

namespace Calritix.Backup.Platform.Domain.Storage;

public sealed class StorageServer : Entity<StorageServerId>
{
    private StorageServer(
        StorageServerId id,
        string name,
        string endpoint,
        string? region,
        string accessKey,
        string secretKey,
        bool useSsl,
        long totalCapacityBytes,
        double? warningThresholdPercentageOverride,
        bool isActive,
        DateTimeOffset createdAtUtc,
        RegionId? regionId,
        DateTimeOffset? scheduledMaintenanceAtUtc)
        : base(id)
    {
        Name = name;
        Endpoint = endpoint;
        Region = region;
        AccessKey = accessKey;
        SecretKey = secretKey;
        UseSsl = useSsl;
        TotalCapacityBytes = totalCapacityBytes;
        WarningThresholdPercentageOverride = warningThresholdPercentageOverride;
        IsActive = isActive;
        CreatedAtUtc = createdAtUtc;
        RegionId = regionId;
        ScheduledMaintenanceAtUtc = scheduledMaintenanceAtUtc;
    }

    public string Name { get; private set; }
    public string Endpoint { get; private set; }
    public string? Region { get; private set; }
    public RegionId? RegionId { get; private set; }
    public string AccessKey { get; private set; }
    public string SecretKey { get; private set; }
    public bool UseSsl { get; private set; }
    public long TotalCapacityBytes { get; private set; }
    public double? WarningThresholdPercentageOverride { get; private set; }
    public bool IsActive { get; private set; }
    public DateTimeOffset CreatedAtUtc { get; }

    /// <summary>
    /// Every server reports the same fixed bucket name, independent of Name or any other field.
    /// </summary>
    public string DerivedBucketName => "tenant-backups";

    public DateTimeOffset? ScheduledMaintenanceAtUtc { get; private set; }

    public static StorageServer Register(
        string name,
        string endpoint,
        string? region,
        string accessKey,
        string secretKey,
        bool useSsl,
        long totalCapacityBytes,
        DateTimeOffset createdAtUtc,
        RegionId? regionId = null)
    {
        // A blank or whitespace region is stored as null and any other region is trimmed.
        return new StorageServer(
            StorageServerId.New(),
            Guard.NotEmpty(name, nameof(name)),
            Guard.NotEmpty(endpoint, nameof(endpoint)),
            string.IsNullOrWhiteSpace(region) ? null : region.Trim(),
            Guard.NotEmpty(accessKey, nameof(accessKey)),
            Guard.NotEmpty(secretKey, nameof(secretKey)),
            useSsl,
            Guard.NotNegative(totalCapacityBytes, nameof(totalCapacityBytes)),
            warningThresholdPercentageOverride: null,
            isActive: true,
            createdAtUtc,
            regionId: regionId,
            scheduledMaintenanceAtUtc: null);
    }

    public void UpdateConnection(
        string name,
        string endpoint,
        string? region,
        string accessKey,
        string secretKey,
        bool useSsl)
    {
        // All four guards run before any property is assigned, so a rejected value leaves the
        // existing connection settings untouched.
        var validName = Guard.NotEmpty(name, nameof(name));
        var validEndpoint = Guard.NotEmpty(endpoint, nameof(endpoint));
        var validAccessKey = Guard.NotEmpty(accessKey, nameof(accessKey));
        var validSecretKey = Guard.NotEmpty(secretKey, nameof(secretKey));
        Name = validName;
        Endpoint = validEndpoint;
        Region = string.IsNullOrWhiteSpace(region) ? null : region.Trim();
        AccessKey = validAccessKey;
        SecretKey = validSecretKey;
        UseSsl = useSsl;
    }

    public void AssignRegion(RegionId? regionId)
    {
        RegionId = regionId;
    }

    public void OverrideWarningThresholdPercentage(double? percentage)
    {
        // The threshold is a fraction from 0 to 1 inclusive, so 0.8 is accepted and 80 is
        // rejected; null removes the override.
        if (percentage.HasValue && (percentage.Value < 0 || percentage.Value > 1))
        {
            throw new DomainException("Warning threshold percentage must be between 0 and 1.");
        }

        WarningThresholdPercentageOverride = percentage;
    }

    public StorageServerCapacityChange IncreaseCapacity(
        long newTotalCapacityBytes,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // Equal capacity is rejected too, so each record this method creates has a previous value
        // strictly below its new one.
        if (newTotalCapacityBytes <= TotalCapacityBytes)
        {
            throw new DomainException("New capacity must be greater than the current capacity.");
        }

        // The change is built before TotalCapacityBytes is reassigned so that it captures the old
        // total as PreviousCapacityBytes.
        var change = StorageServerCapacityChange.Create(
            Id,
            TotalCapacityBytes,
            newTotalCapacityBytes,
            note,
            changedByPlatformUserId,
            changedAtUtc);

        TotalCapacityBytes = newTotalCapacityBytes;
        return change;
    }

    public void EditLatestCapacityIncrease(
        StorageServerCapacityChange latestChange,
        long newTotalCapacityBytes,
        string? note,
        long usedCapacityBytes)
    {
        if (latestChange.StorageServerId != Id)
        {
            throw new DomainException("Capacity change does not belong to this storage server.");
        }

        // A change counts as latest only while its NewCapacityBytes matches the server total, e.g.
        // after increases from 100 to 150 and from 150 to 200, only the one ending at 200 passes.
        if (latestChange.NewCapacityBytes != TotalCapacityBytes)
        {
            throw new DomainException("Only the most recent capacity increase can be edited.");
        }

        // The edited value may fall below the current total but must stay above the pre-increase
        // capacity and at least equal to used bytes: with previous 100, current 150 and 130 used,
        // 140 passes while 120 fails.
        if (newTotalCapacityBytes <= latestChange.PreviousCapacityBytes)
        {
            throw new DomainException("New capacity must be greater than the capacity before this increase.");
        }

        if (newTotalCapacityBytes < usedCapacityBytes)
        {
            throw new DomainException("New capacity cannot be lower than the currently used capacity.");
        }

        // Record and server are updated together, so the record's NewCapacityBytes keeps matching
        // TotalCapacityBytes for any later edit or removal.
        latestChange.UpdateNewCapacity(newTotalCapacityBytes, note);
        TotalCapacityBytes = newTotalCapacityBytes;
    }

    public void RemoveLatestCapacityIncrease(StorageServerCapacityChange latestChange, long usedCapacityBytes)
    {
        if (latestChange.StorageServerId != Id)
        {
            throw new DomainException("Capacity change does not belong to this storage server.");
        }

        if (latestChange.NewCapacityBytes != TotalCapacityBytes)
        {
            throw new DomainException("Only the most recent capacity increase can be removed.");
        }

        // Used bytes equal to the previous capacity are allowed; only strictly more blocks the
        // rollback.
        if (latestChange.PreviousCapacityBytes < usedCapacityBytes)
        {
            throw new DomainException("Removing this increase would drop capacity below the currently used capacity.");
        }

        // Only the server total is reverted here; latestChange itself is not modified.
        TotalCapacityBytes = latestChange.PreviousCapacityBytes;
    }

    public void ScheduleMaintenance(DateTimeOffset? scheduledAtUtc)
    {
        ScheduledMaintenanceAtUtc = scheduledAtUtc;
    }

    public StorageServerStatusChange ChangeStatus(
        bool isActive,
        StorageServerStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // Setting the flag to its current value is rejected, so every returned
        // StorageServerStatusChange represents a real flip.
        if (IsActive == isActive)
        {
            throw new DomainException(isActive ? "StorageServer is already active." : "StorageServer is already inactive.");
        }

        // Created before IsActive is reassigned, so it receives the old flag as its previous
        // state.
        var change = StorageServerStatusChange.Create(
            Id,
            IsActive,
            isActive,
            reason,
            note,
            changedByPlatformUserId,
            changedAtUtc);

        IsActive = isActive;
        return change;
    }
}
