namespace Calritix.Backup.Infrastructure.Storage;

/// <summary>
/// Buffer size for the file streams that storage providers copy through. It matches the 1 MB
/// buffer ChunkedFileUploader writes part files with.
/// </summary>
internal static class StorageTransferBuffer
{
    public const int BufferSize = 1024 * 1024;
}
