/*
 * Implements the storage provider contract against Azure Blob Storage. It checks a target's
 * settings, builds a new service, container or blob client from them on each call, and places
 * every object key under the target's blob prefix. Uploads go either as one put or as staged
 * blocks; the staged path saves a checkpoint through the injected resumable state after each
 * block, so a later run on the unchanged file can skip blocks already staged before it commits the
 * full list. Service errors become failure results for upload, download and delete, but exceptions
 * for test and list.
 */
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;
using Azure;
using Azure.Core;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using System.Globalization;

namespace Calritix.Backup.Infrastructure.Storage;

public sealed class AzureBlobStorageProvider : IStorageProvider
{
    /// <summary>
    /// Bounds for a freshly configured block size, which is clamped into 1 MiB through 512 MiB: 0
    /// MB becomes 1 MiB and 1000 MB becomes 512 MiB.
    /// </summary>
    private const long MinimumChunkSizeBytes = 1024L * 1024L;
    private const long MaximumChunkSizeBytes = 512L * 1024L * 1024L;
    /// <summary>
    /// Key under which the staged path stores the chunk size in a checkpoint's provider state, so a
    /// resumed run rebuilds the same block ids from the same size.
    /// </summary>
    private const string ChunkSizeStateKey = "chunkSizeBytes";

    /// <summary>
    /// Checkpoint store keyed by target id and blob name; only the staged-block upload reads or
    /// writes it.
    /// </summary>
    private readonly IResumableUploadState resumableUploadState;

    public AzureBlobStorageProvider(IResumableUploadState resumableUploadState)
    {
        this.resumableUploadState = resumableUploadState;
    }

    public StorageProviderKind Provider => StorageProviderKind.AzureBlobStorage;

    /// <summary>
    /// Checks that the container exists and that its properties can be read, then writes and
    /// deletes an empty probe blob to prove write access. A missing container throws
    /// InvalidOperationException directly; service errors from the existence, properties or upload
    /// calls are wrapped in InvalidOperationException with the service message.
    /// </summary>
    public async Task TestAsync(StorageTargetOptions target, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(target);
        ValidateTarget(target);

        var containerClient = CreateContainerClient(target);

        try
        {
            var exists = await containerClient.ExistsAsync(cancellationToken).ConfigureAwait(false);
            if (!exists.Value)
            {
                throw new InvalidOperationException(
                    $"Azure Blob container was not found: {target.AzureBlobStorage.ContainerName}");
            }

            await containerClient.GetPropertiesAsync(cancellationToken: cancellationToken).ConfigureAwait(false);

            // The probe name carries a random GUID, so concurrent tests do not collide, and it
            // goes through ResolveObjectKey so it lands under the same prefix as real uploads.
            var testBlobName = ResolveObjectKey(target, $".calritix-backup-test/{Guid.NewGuid():N}.tmp");
            var testBlobClient = containerClient.GetBlockBlobClient(testBlobName);
            using (var testContent = new MemoryStream(Array.Empty<byte>()))
            {
                await testBlobClient.UploadAsync(testContent, cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
            }

            try
            {
                await testBlobClient.DeleteIfExistsAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
            }
            catch (RequestFailedException)
            {
                // Baglanti testi bunu basari saymalidir.
            }
        }
        catch (Exception exception) when (exception is RequestFailedException or AggregateException)
        {
            throw new InvalidOperationException(
                $"Azure Blob Storage connection test failed: {exception.Message}",
                exception);
        }
    }

    /// <summary>
    /// Rejects a missing source file, and an existing blob when Overwrite is false, before any
    /// bytes move; the missing-source failure carries the unresolved key. Service errors are
    /// returned as failure results; other exceptions, such as I/O errors or an unsupported
    /// immutability mode, propagate.
    /// </summary>
    public async Task<StorageOperationResult> UploadAsync(
        StorageUploadRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ValidateTarget(request.Target);

        if (!File.Exists(request.SourceFilePath))
        {
            return StorageOperationResult.Failure(
                $"Source file was not found: {request.SourceFilePath}",
                request.ObjectKey);
        }

        var blobName = ResolveObjectKey(request.Target, request.ObjectKey);
        var containerClient = CreateContainerClient(request.Target);
        var blockBlobClient = containerClient.GetBlockBlobClient(blobName);

        try
        {
            if (!request.Overwrite && (await blockBlobClient.ExistsAsync(cancellationToken).ConfigureAwait(false)).Value)
            {
                return StorageOperationResult.Failure(
                    $"Destination blob already exists: {blobName}",
                    blobName);
            }

            var fileInfo = new FileInfo(request.SourceFilePath);
            // A provider with no single-put limit reports null, which becomes long.MaxValue so any
            // size qualifies.
            var providerSinglePutLimit = StorageProviderChunkingLimits.GetMaximumSinglePutBytes(Provider) ?? long.MaxValue;
            // Single put is used only when chunking is off and the file fits the limit; a larger
            // file goes through staged blocks even with chunking off.
            var useSinglePut = !request.Target.Transfer.UseChunkedUpload &&
                               fileInfo.Length <= providerSinglePutLimit;

            return useSinglePut
                ? await UploadWithSinglePutAsync(request, blockBlobClient, blobName, fileInfo, cancellationToken)
                    .ConfigureAwait(false)
                : await UploadWithStagedBlocksAsync(request, blockBlobClient, blobName, cancellationToken)
                    .ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is RequestFailedException or AggregateException)
        {
            return StorageOperationResult.Failure(
                $"Azure Blob upload failed: {exception.Message}",
                blobName);
        }
    }

    /// <summary>
    /// Sends the whole file in one upload call and reports full progress only after it finishes,
    /// then applies the immutability policy; the reported size is the length read before the
    /// upload.
    /// </summary>
    private static async Task<StorageOperationResult> UploadWithSinglePutAsync(
        StorageUploadRequest request,
        BlockBlobClient blockBlobClient,
        string blobName,
        FileInfo fileInfo,
        CancellationToken cancellationToken)
    {
        await using var source = File.OpenRead(fileInfo.FullName);
        await blockBlobClient.UploadAsync(source, cancellationToken: cancellationToken).ConfigureAwait(false);
        request.Progress?.Report(1d);
        var immutabilityNote = await ApplyImmutabilityPolicyAsync(blockBlobClient, request.Target.AzureBlobStorage, cancellationToken).ConfigureAwait(false);
        var message = immutabilityNote is null
            ? $"Blob uploaded successfully: {blobName}"
            : $"Blob uploaded successfully: {blobName} ({immutabilityNote})";
        return StorageOperationResult.Success(message, blobName, fileInfo.Length);
    }

    /// <summary>
    /// Returns null when immutability is disabled, when RetentionDays is null, zero or negative, or
    /// when the policy is set. Returns a note when the service rejects the policy, so the upload
    /// still counts as a success. An unknown mode throws instead.
    /// </summary>
    private static async Task<string?> ApplyImmutabilityPolicyAsync(
        BlockBlobClient blockBlobClient,
        AzureBlobStorageOptions options,
        CancellationToken cancellationToken)
    {
        if (options.ImmutabilityMode == StorageImmutabilityMode.Disabled ||
            options.RetentionDays is null or <= 0)
        {
            return null;
        }

        var mode = options.ImmutabilityMode switch
        {
            StorageImmutabilityMode.Unlocked => BlobImmutabilityPolicyMode.Unlocked,
            StorageImmutabilityMode.Locked => BlobImmutabilityPolicyMode.Locked,
            _ => throw new InvalidOperationException($"Unsupported immutability mode: {options.ImmutabilityMode}")
        };

        // Expiry counts from now: RetentionDays 30 sets ExpiresOn to the current UTC time plus 30
        // days.
        var policy = new BlobImmutabilityPolicy
        {
            ExpiresOn = DateTimeOffset.UtcNow.AddDays(options.RetentionDays.Value),
            PolicyMode = mode
        };

        try
        {
            await blockBlobClient.SetImmutabilityPolicyAsync(policy, cancellationToken: cancellationToken).ConfigureAwait(false);
            return null;
        }
        catch (RequestFailedException exception)
        {
            return
                $"Not: değişmezlik ilkesi uygulanamadı - {exception.Message}. Konteynerde sürüm düzeyinde değişmezlik desteği (version-level immutability + blob versioning) etkin mi kontrol edin.";
        }
    }

    /// <summary>
    /// Uploads the file as fixed-size blocks with deterministic ids, staging each block and saving
    /// a checkpoint after it, then commits all ids in index order, deletes the checkpoint and
    /// applies the immutability policy. The blob's content changes only at the commit, so a run
    /// stopped partway leaves uncommitted blocks and a checkpoint for the next run.
    /// </summary>
    private async Task<StorageOperationResult> UploadWithStagedBlocksAsync(
        StorageUploadRequest request,
        BlockBlobClient blockBlobClient,
        string blobName,
        CancellationToken cancellationToken)
    {
        var fileInfo = new FileInfo(request.SourceFilePath);
        var sourceLength = fileInfo.Length;
        var sourceLastWriteUtc = fileInfo.LastWriteTimeUtc;
        var existingCheckpoint = await resumableUploadState
            .FindAsync(request.Target.Id, blobName, cancellationToken)
            .ConfigureAwait(false);

        long chunkSizeBytes;
        // A checkpoint is reused only when it matches the current file length and write time and
        // holds a positive, parseable chunk size; otherwise it is deleted and the size comes from
        // configuration.
        if (existingCheckpoint is not null &&
            existingCheckpoint.MatchesSourceFile(sourceLength, sourceLastWriteUtc) &&
            existingCheckpoint.ProviderState.TryGetValue(ChunkSizeStateKey, out var storedChunkSize) &&
            long.TryParse(storedChunkSize, out var parsedChunkSize) &&
            parsedChunkSize > 0)
        {
            chunkSizeBytes = parsedChunkSize;
        }
        else
        {
            // Clearing the variable skips the uncommitted block lookup below and gives
            // createdAtUtc a new value.
            existingCheckpoint = null;
            await resumableUploadState.DeleteAsync(request.Target.Id, blobName, cancellationToken)
                .ConfigureAwait(false);
            var configuredChunkSize = request.Target.Transfer.MultipartSizeMegabytes * 1024L * 1024L;
            chunkSizeBytes = Math.Clamp(configuredChunkSize, MinimumChunkSizeBytes, MaximumChunkSizeBytes);
        }
        // Ceiling division: a 10 MiB file with 4 MiB chunks gives (10 + 4 - 1) / 4 = 3 blocks, the
        // last holding 2 MiB; an empty file gives none, so an empty block list is committed.
        var totalBlocks = sourceLength == 0L
            ? 0
            : (int)((sourceLength + chunkSizeBytes - 1L) / chunkSizeBytes);
        var blockIds = new List<string>(totalBlocks);
        // Block ids depend on the index, the source length, the write time and the chunk size, so
        // a resumed run rebuilds the same ids and can match them against blocks staged by an
        // earlier attempt on the same source.
        var sourceTag = sourceLength.ToString("X16", CultureInfo.InvariantCulture) +
                        sourceLastWriteUtc.Ticks.ToString("X16", CultureInfo.InvariantCulture) +
                        chunkSizeBytes.ToString("X8", CultureInfo.InvariantCulture);
        for (var blockIndex = 0; blockIndex < totalBlocks; blockIndex++)
        {
            blockIds.Add(ComputeBlockId(blockIndex, sourceTag));
        }
        var stagedBlockIds = new HashSet<string>(StringComparer.Ordinal);
        // Without a reused checkpoint every block is staged anew, even if the service still holds
        // uncommitted blocks with the same ids.
        if (existingCheckpoint is not null)
        {
            try
            {
                var blockList = await blockBlobClient
                    .GetBlockListAsync(BlockListTypes.Uncommitted, cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                foreach (var block in blockList.Value.UncommittedBlocks)
                {
                    stagedBlockIds.Add(block.Name);
                }
            }
            catch (RequestFailedException)
            {
                // Eksik blok listesi güvenli fallback ile sıfırdan stage ederek çözülür.
            }
        }

        // A resumed upload keeps the checkpoint's original creation time; each save refreshes only
        // the update time.
        var createdAtUtc = existingCheckpoint?.CreatedAtUtc ?? DateTimeOffset.UtcNow;
        // The buffer is one chunk, or the whole file when that is smaller: a 3 MiB file with 4 MiB
        // chunks gets a 3 MiB buffer.
        var buffer = new byte[Math.Min(chunkSizeBytes, sourceLength == 0L ? chunkSizeBytes : sourceLength)];
        if (buffer.Length == 0)
        {
            buffer = new byte[MinimumChunkSizeBytes];
        }

        await using var source = File.OpenRead(request.SourceFilePath);
        var bytesCompleted = 0L;
        for (var blockIndex = 0; blockIndex < totalBlocks; blockIndex++)
        {
            // Each block is addressed by its own offset: with 4 MiB chunks, block 2 starts at 8
            // MiB and takes the smaller of 4 MiB and the remaining bytes.
            var offset = blockIndex * chunkSizeBytes;
            var requestedBytes = (int)Math.Min(chunkSizeBytes, sourceLength - offset);
            var blockId = blockIds[blockIndex];
            // A block already staged under the same id counts toward progress without being read
            // or sent again.
            if (stagedBlockIds.Contains(blockId))
            {
                bytesCompleted += requestedBytes;
                request.Progress?.Report(sourceLength <= 0
                    ? 1d
                    : (double)bytesCompleted / sourceLength);
                continue;
            }

            // Skipped blocks leave the stream position behind this block's offset, so it is set
            // explicitly.
            source.Seek(offset, SeekOrigin.Begin);
            // A file that shrank since its length was taken ends the upload with an
            // EndOfStreamException, so a short block is never staged and committed.
            var bytesRead = await source.ReadAtLeastAsync(
                    buffer.AsMemory(0, requestedBytes),
                    requestedBytes,
                    throwOnEndOfStream: true,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // The stream wraps the shared buffer without copying; awaiting the stage call finishes
            // the send before the next pass refills the buffer.
            using var blockStream = new MemoryStream(buffer, 0, bytesRead, writable: false);
            await blockBlobClient
                .StageBlockAsync(blockId, blockStream, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            bytesCompleted += bytesRead;
            request.Progress?.Report(sourceLength <= 0
                ? 1d
                : (double)bytesCompleted / sourceLength);

            // The checkpoint records cumulative bytes, skipped blocks included, and the chunk size
            // as text that the resume check above parses back.
            await resumableUploadState.SaveAsync(
                    new ResumableUploadCheckpoint(
                        Provider,
                        request.Target.Id,
                        blobName,
                        request.SourceFilePath,
                        sourceLength,
                        sourceLastWriteUtc,
                        bytesCompleted,
                        new Dictionary<string, string>
                        {
                            [ChunkSizeStateKey] = chunkSizeBytes.ToString()
                        },
                        createdAtUtc,
                        DateTimeOffset.UtcNow),
                    cancellationToken)
                .ConfigureAwait(false);
        }

        // The commit lists every id in index order, including blocks staged by earlier runs.
        await blockBlobClient.CommitBlockListAsync(blockIds, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // The checkpoint is removed only after a successful commit, so a failed commit leaves it
        // for a retry.
        await resumableUploadState.DeleteAsync(request.Target.Id, blobName, cancellationToken)
            .ConfigureAwait(false);

        var immutabilityNote = await ApplyImmutabilityPolicyAsync(blockBlobClient, request.Target.AzureBlobStorage, cancellationToken)
            .ConfigureAwait(false);
        var stagedMessage = immutabilityNote is null
            ? $"Blob uploaded successfully: {blobName}"
            : $"Blob uploaded successfully: {blobName} ({immutabilityNote})";
        return StorageOperationResult.Success(stagedMessage, blobName, sourceLength);
    }

    /// <summary>
    /// For index 3 the plain text is block-00000003- followed by the 40-character tag, and the id
    /// is its base64 form.
    /// </summary>
    private static string ComputeBlockId(int index, string sourceTag)
    {
        // The D8 padding and the fixed-width tag keep every id the same length, which the service
        // requires of all block ids within one blob.
        var plain = "block-" + index.ToString("D8", CultureInfo.InvariantCulture) + "-" + sourceTag;
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plain));
    }

    /// <summary>
    /// Downloads a blob to a local path, refusing to replace an existing file unless Overwrite is
    /// set and creating missing parent folders first. The reported size is read from the local file
    /// afterwards. Service errors become failure results; local I/O errors propagate.
    /// </summary>
    public async Task<StorageOperationResult> DownloadAsync(
        StorageDownloadRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ValidateTarget(request.Target);

        if (File.Exists(request.DestinationFilePath) && !request.Overwrite)
        {
            return StorageOperationResult.Failure(
                $"Destination file already exists: {request.DestinationFilePath}",
                request.ObjectKey);
        }

        var blobName = ResolveObjectKey(request.Target, request.ObjectKey);
        var blobClient = CreateBlobClient(request.Target, blobName);

        try
        {
            CreateParentDirectory(request.DestinationFilePath);
            await blobClient.DownloadToAsync(request.DestinationFilePath, cancellationToken).ConfigureAwait(false);

            var fileInfo = new FileInfo(request.DestinationFilePath);
            return StorageOperationResult.Success(
                $"Blob downloaded successfully: {blobName}",
                blobName,
                fileInfo.Length);
        }
        catch (Exception exception) when (exception is RequestFailedException or AggregateException)
        {
            return StorageOperationResult.Failure(
                $"Azure Blob download failed: {exception.Message}",
                blobName);
        }
    }

    /// <summary>
    /// A blob that does not exist still yields success, since DeleteIfExistsAsync does not fail on
    /// a missing blob.
    /// </summary>
    public async Task<StorageOperationResult> DeleteAsync(
        StorageDeleteRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ValidateTarget(request.Target);

        var blobName = ResolveObjectKey(request.Target, request.ObjectKey);
        var blobClient = CreateBlobClient(request.Target, blobName);

        try
        {
            await blobClient.DeleteIfExistsAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
            return StorageOperationResult.Success(
                $"Blob deleted successfully: {blobName}",
                blobName);
        }
        catch (Exception exception) when (exception is RequestFailedException or AggregateException)
        {
            return StorageOperationResult.Failure(
                $"Azure Blob delete failed: {exception.Message}",
                blobName);
        }
    }

    /// <summary>
    /// Reads every page of the listing into memory before returning, under the prefix resolved
    /// against the target's blob prefix. A blob with no content length is reported as size 0.
    /// Service errors are thrown as InvalidOperationException rather than returned.
    /// </summary>
    public async Task<IReadOnlyCollection<StorageObjectDescriptor>> ListAsync(
        StorageListRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ValidateTarget(request.Target);

        var prefix = ResolveObjectKey(request.Target, request.Prefix);
        var containerClient = CreateContainerClient(request.Target);
        var descriptors = new List<StorageObjectDescriptor>();

        try
        {
            // None for traits and states asks for basic properties only and leaves out snapshots,
            // versions and deleted blobs.
            await foreach (var item in containerClient.GetBlobsAsync(traits: BlobTraits.None, states: BlobStates.None, prefix: prefix, cancellationToken: cancellationToken)
                               .ConfigureAwait(false))
            {
                descriptors.Add(new StorageObjectDescriptor(
                    item.Name,
                    item.Properties.ContentLength ?? 0,
                    item.Properties.LastModified,
                    item.Properties.ETag?.ToString()));
            }
        }
        catch (Exception exception) when (exception is RequestFailedException or AggregateException)
        {
            throw new InvalidOperationException(
                $"Azure Blob list operation failed: {exception.Message}",
                exception);
        }

        return descriptors;
    }

    /// <summary>
    /// Throws InvalidOperationException when the target belongs to another provider, has no
    /// container name, or lacks credentials. A connection string is enough on its own; without one,
    /// an account name plus either an account key or a SAS token is required.
    /// </summary>
    private void ValidateTarget(StorageTargetOptions target)
    {
        if (target.Provider != Provider)
        {
            throw new InvalidOperationException(
                $"Storage target provider mismatch. Expected {Provider} but received {target.Provider}.");
        }

        var settings = target.AzureBlobStorage;
        if (string.IsNullOrWhiteSpace(settings.ContainerName))
        {
            throw new InvalidOperationException("Azure Blob Storage container name must not be empty.");
        }

        var hasConnectionString = !string.IsNullOrWhiteSpace(settings.ConnectionString);
        var hasAccountName = !string.IsNullOrWhiteSpace(settings.AccountName);
        var hasAccountKey = !string.IsNullOrWhiteSpace(settings.AccountKey);
        var hasSasToken = !string.IsNullOrWhiteSpace(settings.SasToken);

        if (!hasConnectionString && !hasAccountName)
        {
            throw new InvalidOperationException("Azure Blob Storage account name must not be empty.");
        }

        if (!hasConnectionString && hasAccountName && !hasAccountKey && !hasSasToken)
        {
            throw new InvalidOperationException(
                "Azure Blob Storage requires a connection string, account key, or SAS token.");
        }
    }

    /// <summary>
    /// Credentials are picked in a fixed order: connection string, then a SAS token only when no
    /// account key is set, else the shared key, so a key wins over a SAS token when both are
    /// present.
    /// </summary>
    private static BlobServiceClient CreateServiceClient(StorageTargetOptions target)
    {
        var settings = target.AzureBlobStorage;

        if (!string.IsNullOrWhiteSpace(settings.ConnectionString))
        {
            return new BlobServiceClient(settings.ConnectionString);
        }

        if (string.IsNullOrWhiteSpace(settings.AccountKey) && !string.IsNullOrWhiteSpace(settings.SasToken))
        {
            // Trimming a leading question mark lets the token be stored with or without it while
            // the URI gets exactly one.
            var normalizedSasToken = settings.SasToken.TrimStart('?');
            return new BlobServiceClient(
                new Uri($"https://{settings.AccountName}.blob.core.windows.net?{normalizedSasToken}"));
        }

        var accountUri = new Uri($"https://{settings.AccountName}.blob.core.windows.net");
        // ValidateTarget required a key or SAS token, and the SAS-only case returned above, so a
        // key is present here.
        var credential = new StorageSharedKeyCredential(settings.AccountName, settings.AccountKey!);
        return new BlobServiceClient(accountUri, credential);
    }

    private static BlobContainerClient CreateContainerClient(StorageTargetOptions target)
    {
        return CreateServiceClient(target).GetBlobContainerClient(target.AzureBlobStorage.ContainerName);
    }

    private static BlobClient CreateBlobClient(StorageTargetOptions target, string blobName)
    {
        return CreateContainerClient(target).GetBlobClient(blobName);
    }

    /// <summary>
    /// Joins the blob prefix and the key with one slash after trimming slashes at both ends of
    /// each. A key that already starts with the prefix, compared without regard to case, is kept,
    /// so resolving twice adds no second prefix. Example: prefix /backups/ and key db/a.bak give
    /// backups/db/a.bak; key BACKUPS/db/a.bak stays unchanged.
    /// </summary>
    private static string ResolveObjectKey(StorageTargetOptions target, string? requestedKey)
    {
        var basePrefix = (target.AzureBlobStorage.BlobPrefix ?? string.Empty).Trim('/');
        var normalizedKey = (requestedKey ?? string.Empty).Trim('/');

        if (string.IsNullOrEmpty(basePrefix))
        {
            return normalizedKey;
        }

        if (normalizedKey.StartsWith(basePrefix + "/", StringComparison.OrdinalIgnoreCase) ||
            normalizedKey.Equals(basePrefix, StringComparison.OrdinalIgnoreCase))
        {
            return normalizedKey;
        }

        // An empty key resolves to the prefix and its slash, which lets a list call with no prefix
        // cover the whole base folder and no sibling folder whose name starts the same way.
        return string.IsNullOrEmpty(normalizedKey)
            ? basePrefix + "/"
            : $"{basePrefix}/{normalizedKey}";
    }

    /// <summary>
    /// A bare file name has no folder part, so nothing is created.
    /// </summary>
    private static void CreateParentDirectory(string filePath)
    {
        var directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }
}
