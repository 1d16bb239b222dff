/*
 * Copies a local file to a local destination through a sibling .part file that is moved into place
 * only when complete, so the destination receives only a finished copy. With chunked upload off it
 * copies in one step and discards any checkpoint; with it on, it copies chunk by chunk, saving a
 * checkpoint after each chunk, and resumes from the part file when the checkpoint and the part
 * file's length still agree with the source.
 */
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Infrastructure.Storage;

internal static class ChunkedFileUploader
{
    private const int MinimumChunkSizeBytes = 1024 * 1024;

    public static async Task<StorageOperationResult> UploadAsync(
        IResumableUploadState resumableUploadState,
        StorageProviderKind providerKind,
        StorageUploadRequest request,
        string destinationPath,
        string successMessage,
        CancellationToken cancellationToken)
    {
        var sourceFileInfo = new FileInfo(request.SourceFilePath);
        var sourceLength = sourceFileInfo.Length;
        var sourceLastWriteUtc = sourceFileInfo.LastWriteTimeUtc;
        var partPath = destinationPath + ".part";

        // Clearing the checkpoint and any stale part file keeps a later chunked run from resuming
        // from leftovers.
        if (!request.Target.Transfer.UseChunkedUpload)
        {
            await resumableUploadState.DeleteAsync(request.Target.Id, request.ObjectKey, cancellationToken)
                .ConfigureAwait(false);
            if (File.Exists(partPath))
            {
                File.Delete(partPath);
            }

            File.Copy(request.SourceFilePath, partPath, overwrite: true);
            request.Progress?.Report(1d);
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }

            File.Move(partPath, destinationPath);
            return StorageOperationResult.Success(successMessage, request.ObjectKey, sourceLength);
        }

        var existingCheckpoint = await resumableUploadState.FindAsync(
                request.Target.Id,
                request.ObjectKey,
                cancellationToken)
            .ConfigureAwait(false);

        var resumeOffset = 0L;
        // Resuming requires the source length and write time to match the checkpoint and the part
        // file to hold exactly BytesCompleted bytes; any mismatch deletes both and starts at zero.
        if (existingCheckpoint is not null &&
            existingCheckpoint.MatchesSourceFile(sourceLength, sourceLastWriteUtc) &&
            File.Exists(partPath) &&
            new FileInfo(partPath).Length == existingCheckpoint.BytesCompleted)
        {
            resumeOffset = existingCheckpoint.BytesCompleted;
        }
        else
        {
            existingCheckpoint = null;
            await resumableUploadState.DeleteAsync(request.Target.Id, request.ObjectKey, cancellationToken)
                .ConfigureAwait(false);
            if (File.Exists(partPath))
            {
                File.Delete(partPath);
            }
        }

        // Configured sizes below 1 MiB, including 0, are raised to it; 8 MB gives an 8 MiB buffer.
        var chunkSizeBytes = Math.Max(
            MinimumChunkSizeBytes,
            request.Target.Transfer.MultipartSizeMegabytes * 1024 * 1024);
        var buffer = new byte[chunkSizeBytes];
        var createdAtUtc = existingCheckpoint?.CreatedAtUtc ?? DateTimeOffset.UtcNow;
        var bytesCompleted = resumeOffset;

        await using (var source = File.OpenRead(request.SourceFilePath))
        {
            // Open keeps the bytes already in the part file when resuming, while Create truncates
            // it for a fresh copy.
            await using var destination = new FileStream(
                partPath,
                resumeOffset > 0L ? FileMode.Open : FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                bufferSize: MinimumChunkSizeBytes,
                useAsync: true);

            if (resumeOffset > 0L)
            {
                source.Seek(resumeOffset, SeekOrigin.Begin);
                destination.Seek(resumeOffset, SeekOrigin.Begin);
            }

            // Each pass fills the buffer unless the source ends first, so only the last chunk can
            // be short: 10 MiB with 4 MiB chunks copies 4, 4 and 2 MiB.
            while (bytesCompleted < sourceLength)
            {
                var bytesRead = await source.ReadAtLeastAsync(
                        buffer,
                        buffer.Length,
                        throwOnEndOfStream: false,
                        cancellationToken: cancellationToken)
                    .ConfigureAwait(false);

                // A zero-byte read means the file shrank during the copy, so the copy fails
                // instead of looping forever or moving an incomplete part file into place.
                if (bytesRead <= 0)
                {
                    throw new IOException(
                        $"Source file '{request.SourceFilePath}' became shorter than {sourceLength} bytes during the copy.");
                }

                await destination.WriteAsync(buffer.AsMemory(0, bytesRead), cancellationToken).ConfigureAwait(false);
                bytesCompleted += bytesRead;
                request.Progress?.Report(sourceLength <= 0
                    ? 1d
                    : (double)bytesCompleted / sourceLength);

                // Saved after each written chunk with an empty provider state, recording the bytes
                // now in the part file.
                await resumableUploadState.SaveAsync(
                        new ResumableUploadCheckpoint(
                            providerKind,
                            request.Target.Id,
                            request.ObjectKey,
                            request.SourceFilePath,
                            sourceLength,
                            sourceLastWriteUtc,
                            bytesCompleted,
                            new Dictionary<string, string>(),
                            createdAtUtc,
                            DateTimeOffset.UtcNow),
                        cancellationToken)
                    .ConfigureAwait(false);
            }

            await destination.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        // The move runs before the checkpoint is deleted; if the process stops between them, the
        // next run finds no part file and discards the stale checkpoint.
        if (File.Exists(destinationPath))
        {
            File.Delete(destinationPath);
        }

        File.Move(partPath, destinationPath);
        await resumableUploadState.DeleteAsync(request.Target.Id, request.ObjectKey, cancellationToken)
            .ConfigureAwait(false);

        return StorageOperationResult.Success(successMessage, request.ObjectKey, sourceLength);
    }
}
