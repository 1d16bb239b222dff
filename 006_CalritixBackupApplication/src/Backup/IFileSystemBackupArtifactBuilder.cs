/*
 * Contract that builds a file system backup artifact from a build request, asynchronously.
 */
namespace Calritix.Backup.Application.Backup;

public interface IFileSystemBackupArtifactBuilder
{
    Task<FileSystemBackupBuildResult> BuildAsync(FileSystemBackupBuildRequest request, CancellationToken cancellationToken = default);
}
