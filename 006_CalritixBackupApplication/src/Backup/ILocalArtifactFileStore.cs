/*
 * Local file operations on artifact paths: an existence check, the file length, deletion, and a
 * move with an overwrite flag.
 */
namespace Calritix.Backup.Application.Backup;

public interface ILocalArtifactFileStore
{
    bool Exists(string filePath);

    long GetLength(string filePath);

    void Delete(string filePath);

    void Move(string sourceFilePath, string destinationFilePath, bool overwrite);
}
