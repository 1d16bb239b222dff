using Calritix.Backup.Application.Backup;

namespace Calritix.Backup.Infrastructure.Storage;

/// <summary>
/// Local artifact operations straight on the file system. Errors are not caught here: a missing
/// file in GetLength, or an existing destination in Move without overwrite, throws to the caller.
/// </summary>
public sealed class LocalArtifactFileStore : ILocalArtifactFileStore
{
    public bool Exists(string filePath) => File.Exists(filePath);

    public long GetLength(string filePath) => new FileInfo(filePath).Length;

    public void Delete(string filePath) => File.Delete(filePath);

    public void Move(string sourceFilePath, string destinationFilePath, bool overwrite)
        => File.Move(sourceFilePath, destinationFilePath, overwrite);
}
