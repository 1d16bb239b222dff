/*
 * Contract that finds, saves and deletes resumable run state by job id. FindAsync has a nullable
 * result for when no state is stored.
 */
namespace Calritix.Backup.Application.Backup;

public interface IResumableRunStateStore
{
    Task<ResumableRunState?> FindAsync(string jobId, CancellationToken cancellationToken = default);

    Task SaveAsync(ResumableRunState state, CancellationToken cancellationToken = default);

    Task DeleteAsync(string jobId, CancellationToken cancellationToken = default);
}
