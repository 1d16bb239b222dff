/*
 * Declares the contract for storage servers and their capacity history. Servers are listed,
 * created, updated with an expectedVersion, activated or deactivated with a reason and note, given
 * an optional maintenance time, and deleted. Capacity increases are kept as separate change
 * entries that can be listed, edited and removed by change id. There are two connection tests: one
 * for a saved server and one for connection details passed in directly.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IStorageServerDirectoryService
{
    Task<IReadOnlyList<StorageServerRow>> ListAsync(
        CancellationToken cancellationToken = default);

    Task<StorageServerRow> CreateAsync(
        StorageServerEditRequest request,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task<StorageServerRow> UpdateAsync(
        Guid storageServerId,
        StorageServerEditRequest request,
        uint expectedVersion,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task ChangeStatusAsync(
        Guid storageServerId,
        bool isActive,
        string reason,
        string note,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// scheduledAtUtc is nullable, so a call may pass no time at all, and the updated server row is
    /// returned.
    /// </summary>
    Task<StorageServerRow> ScheduleMaintenanceAsync(
        Guid storageServerId,
        DateTimeOffset? scheduledAtUtc,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// newTotalCapacityBytes is the total after the change, as a long byte count, not the amount
    /// added; the note goes with the change.
    /// </summary>
    Task IncreaseCapacityAsync(
        Guid storageServerId,
        long newTotalCapacityBytes,
        string note,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<StorageServerCapacityChangeRow>> ListCapacityHistoryAsync(
        Guid storageServerId,
        CancellationToken cancellationToken = default);

    Task UpdateCapacityIncreaseAsync(
        Guid storageServerId,
        Guid changeId,
        long newTotalCapacityBytes,
        string note,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task DeleteCapacityIncreaseAsync(
        Guid storageServerId,
        Guid changeId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<StorageServerAssignedTenantRow>> ListAssignedTenantsAsync(
        Guid storageServerId,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(
        Guid storageServerId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task<StorageServerConnectionTestResult> TestConnectionAsync(
        Guid storageServerId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This overload takes the endpoint, keys, SSL flag and bucket name directly instead of a
    /// stored server id, so details can be tested before a server record exists.
    /// </summary>
    Task<StorageServerConnectionTestResult> TestConnectionAsync(
        string endpoint,
        string accessKey,
        string secretKey,
        bool useSsl,
        string bucketName,
        CancellationToken cancellationToken = default);
}
