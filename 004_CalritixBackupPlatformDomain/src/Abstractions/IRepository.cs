/*
 * Base contract the entity repositories here extend: fetch one entity by its typed id, add one,
 * and update one, each asynchronous with an optional cancellation token.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IRepository<TEntity, TId>
{
    Task<TEntity> GetByIdAsync(TId id, CancellationToken cancellationToken = default);

    Task AddAsync(TEntity entity, CancellationToken cancellationToken = default);

    Task UpdateAsync(TEntity entity, CancellationToken cancellationToken = default);
}
