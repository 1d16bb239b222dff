/*
 * Contract that stores resumable upload checkpoints keyed by target id and object key. It can find
 * a checkpoint, possibly null, save one, or delete one.
 */
namespace Calritix.Backup.Application.Storage;

public interface IResumableUploadState
{
    Task<ResumableUploadCheckpoint?> FindAsync(string targetId, string objectKey, CancellationToken cancellationToken = default);

    Task SaveAsync(ResumableUploadCheckpoint checkpoint, CancellationToken cancellationToken = default);

    Task DeleteAsync(string targetId, string objectKey, CancellationToken cancellationToken = default);
}
