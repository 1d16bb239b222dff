/*
 * Storage-migration-job data access: besides the generic operations it lists all jobs, finds the
 * active job of one subscription, lists jobs due up to a given UTC instant, and lists jobs whose
 * notification is still outstanding.
 */
using Calritix.Backup.Platform.Domain.Storage;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IStorageMigrationJobRepository : IRepository<StorageMigrationJob, StorageMigrationJobId>
{
    Task<IReadOnlyCollection<StorageMigrationJob>> ListAllAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns one job rather than a collection for the given subscription.
    /// </summary>
    Task<StorageMigrationJob> GetActiveBySubscriptionAsync(TenantApplicationSubscriptionId subscriptionId, CancellationToken cancellationToken = default);

    /// <summary>asOfUtc'ye kadar zamanı gelmiş işleri döndürür.</summary>
    Task<IReadOnlyCollection<StorageMigrationJob>> ListDueAsync(DateTimeOffset asOfUtc, CancellationToken cancellationToken = default);

    /// <summary>Bildirimi henüz yapılmamış işler.</summary>
    Task<IReadOnlyCollection<StorageMigrationJob>> ListPendingNotificationAsync(CancellationToken cancellationToken = default);
}
