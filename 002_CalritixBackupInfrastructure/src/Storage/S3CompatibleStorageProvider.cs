using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Infrastructure.Storage;

/// <summary>
/// One instance per S3-style StorageProviderKind, all talking the S3 API through AWSSDK.S3 with the
/// target's S3Compatible settings. Platform- and provisioning-managed targets take their endpoint
/// and keys from the provisioning storage settings when those are available. Large files go up as
/// multipart uploads whose upload id and finished parts are kept in IResumableUploadState, so a
/// later attempt continues from the saved parts.
/// </summary>
public sealed class S3CompatibleStorageProvider : IStorageProvider, IServerSideCopyStorageProvider
{
    private const long OneMiB = 1024L * 1024L;

    /// <summary>
    /// S3 rejects parts below 5 MiB (except the last) and above 5 GiB, and allows 10,000 parts.
    /// </summary>
    private const long MinimumPartSizeBytes = 5L * OneMiB;
    private const long MaximumPartSizeBytes = 5L * 1024L * OneMiB;
    private const int MaximumPartCount = 10_000;

    private const string UploadIdStateKey = "uploadId";
    private const string PartSizeStateKey = "partSizeBytes";
    private const string PartStateKeyPrefix = "part:";

    private readonly IProvisioningSettingsReader provisioningSettingsReader;
    private readonly IResumableUploadState resumableUploadState;

    public S3CompatibleStorageProvider(
        StorageProviderKind provider,
        IProvisioningSettingsReader provisioningSettingsReader,
        IResumableUploadState resumableUploadState)
    {
        Provider = provider;
        this.provisioningSettingsReader = provisioningSettingsReader;
        this.resumableUploadState = resumableUploadState;
    }

    public StorageProviderKind Provider { get; }

    public async Task TestAsync(StorageTargetOptions target, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(target);
        var connection = ResolveConnection(target);

        try
        {
            using var client = CreateClient(connection, target.Transfer);
            // Listing one key proves the credentials and read access to the bucket.
            await client.ListObjectsV2Async(
                    new ListObjectsV2Request { BucketName = connection.BucketName, MaxKeys = 1 },
                    cancellationToken)
                .ConfigureAwait(false);

            // An empty probe object is written and removed, so the test proves write permission
            // as well.
            var probeKey = ResolveObjectKey(connection, $".calritix-backup-test/{Guid.NewGuid():N}.tmp");
            await client.PutObjectAsync(
                    new PutObjectRequest
                    {
                        BucketName = connection.BucketName,
                        Key = probeKey,
                        InputStream = new MemoryStream([])
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            // Failing to delete the probe does not fail the test; on an object-locked bucket the
            // delete only adds a delete marker.
            try
            {
                await client.DeleteObjectAsync(connection.BucketName, probeKey, cancellationToken).ConfigureAwait(false);
            }
            catch (AmazonServiceException)
            {
            }
        }
        catch (Exception exception) when (IsTransferFailure(exception, cancellationToken))
        {
            throw new InvalidOperationException(
                $"S3 uyumlu depolama bağlantı testi başarısız oldu ({connection.ServiceUrl ?? connection.Region}/{connection.BucketName}): {exception.Message}",
                exception);
        }
    }

    public async Task<StorageOperationResult> UploadAsync(
        StorageUploadRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var connection = ResolveConnection(request.Target);

        if (!File.Exists(request.SourceFilePath))
        {
            return StorageOperationResult.Failure(
                $"Source file was not found: {request.SourceFilePath}",
                request.ObjectKey);
        }

        var objectKey = ResolveObjectKey(connection, request.ObjectKey);
        if (string.IsNullOrEmpty(objectKey))
        {
            throw new InvalidOperationException("Storage object key is required.");
        }

        try
        {
            using var client = CreateClient(connection, request.Target.Transfer);

            // As with Azure, the existence check and the upload are separate requests.
            if (!request.Overwrite && await ObjectExistsAsync(client, connection.BucketName, objectKey, cancellationToken).ConfigureAwait(false))
            {
                return StorageOperationResult.Failure($"Destination object already exists: {objectKey}", objectKey);
            }

            var fileInfo = new FileInfo(request.SourceFilePath);
            var partSizeBytes = ComputePartSize(connection.PartSizeBytes, fileInfo.Length);
            var singlePutLimit = StorageProviderChunkingLimits.GetMaximumSinglePutBytes(Provider) ?? long.MaxValue;
            // A file that fits in one part gains nothing from a multipart upload; one above the
            // single-put limit must use it whatever the settings say.
            var useMultipart = fileInfo.Length > singlePutLimit ||
                               (fileInfo.Length > connection.MultipartThresholdBytes && fileInfo.Length > partSizeBytes);

            var lockNote = ResolveObjectLock(request.Target.S3Compatible, out var lockMode, out var retainUntil);
            var message = useMultipart
                ? await UploadMultipartAsync(client, connection, request, objectKey, fileInfo, partSizeBytes, lockMode, retainUntil, cancellationToken).ConfigureAwait(false)
                : await UploadSinglePutAsync(client, connection, request, objectKey, fileInfo, lockMode, retainUntil, cancellationToken).ConfigureAwait(false);

            return StorageOperationResult.Success(
                lockNote is null ? message : $"{message} ({lockNote})",
                objectKey,
                fileInfo.Length);
        }
        catch (Exception exception) when (IsTransferFailure(exception, cancellationToken))
        {
            return StorageOperationResult.Failure($"S3 upload failed: {exception.Message}", objectKey);
        }
    }

    private static async Task<string> UploadSinglePutAsync(
        IAmazonS3 client,
        S3Connection connection,
        StorageUploadRequest request,
        string objectKey,
        FileInfo fileInfo,
        ObjectLockMode? lockMode,
        DateTime? retainUntil,
        CancellationToken cancellationToken)
    {
        var putRequest = new PutObjectRequest
        {
            BucketName = connection.BucketName,
            Key = objectKey,
            FilePath = fileInfo.FullName,
            UseChunkEncoding = false
        };
        if (lockMode is not null)
        {
            putRequest.ObjectLockMode = lockMode;
            putRequest.ObjectLockRetainUntilDate = retainUntil;
            // S3 requires an integrity header on every object-lock write.
            putRequest.MD5Digest = await ComputeMd5Async(fileInfo.FullName, 0, fileInfo.Length, cancellationToken).ConfigureAwait(false);
        }

        await client.PutObjectAsync(putRequest, cancellationToken).ConfigureAwait(false);
        request.Progress?.Report(1d);
        return $"Object uploaded successfully: {objectKey}";
    }

    private async Task<string> UploadMultipartAsync(
        IAmazonS3 client,
        S3Connection connection,
        StorageUploadRequest request,
        string objectKey,
        FileInfo fileInfo,
        long partSizeBytes,
        ObjectLockMode? lockMode,
        DateTime? retainUntil,
        CancellationToken cancellationToken)
    {
        var sourceLength = fileInfo.Length;
        var sourceLastWriteUtc = fileInfo.LastWriteTimeUtc;
        var checkpoint = await resumableUploadState
            .FindAsync(request.Target.Id, objectKey, cancellationToken)
            .ConfigureAwait(false);

        string? uploadId = null;
        var completedParts = new SortedDictionary<int, string>();
        // A checkpoint is reused only for the same source file and with its recorded part size, so
        // the saved part numbers still cover the same byte ranges.
        if (checkpoint is not null &&
            checkpoint.MatchesSourceFile(sourceLength, sourceLastWriteUtc) &&
            checkpoint.ProviderState.TryGetValue(UploadIdStateKey, out var savedUploadId) &&
            !string.IsNullOrWhiteSpace(savedUploadId) &&
            checkpoint.ProviderState.TryGetValue(PartSizeStateKey, out var savedPartSize) &&
            long.TryParse(savedPartSize, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedPartSize) &&
            parsedPartSize > 0)
        {
            uploadId = savedUploadId;
            partSizeBytes = parsedPartSize;
            foreach (var (key, value) in checkpoint.ProviderState)
            {
                if (key.StartsWith(PartStateKeyPrefix, StringComparison.Ordinal) &&
                    int.TryParse(key[PartStateKeyPrefix.Length..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var partNumber))
                {
                    completedParts[partNumber] = value;
                }
            }
        }
        else
        {
            checkpoint = null;
            await resumableUploadState.DeleteAsync(request.Target.Id, objectKey, cancellationToken).ConfigureAwait(false);
        }

        try
        {
            return await UploadPartsAsync(client, connection, request, objectKey, fileInfo, partSizeBytes, uploadId, completedParts, checkpoint?.CreatedAtUtc, lockMode, retainUntil, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (AmazonS3Exception exception) when (uploadId is not null && string.Equals(exception.ErrorCode, "NoSuchUpload", StringComparison.OrdinalIgnoreCase))
        {
            // The server dropped the saved upload (aborted or expired), so its parts are gone and
            // the upload starts over under a new id.
            await resumableUploadState.DeleteAsync(request.Target.Id, objectKey, cancellationToken).ConfigureAwait(false);
            return await UploadPartsAsync(client, connection, request, objectKey, fileInfo, ComputePartSize(connection.PartSizeBytes, sourceLength), null, new SortedDictionary<int, string>(), null, lockMode, retainUntil, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    private async Task<string> UploadPartsAsync(
        IAmazonS3 client,
        S3Connection connection,
        StorageUploadRequest request,
        string objectKey,
        FileInfo fileInfo,
        long partSizeBytes,
        string? uploadId,
        SortedDictionary<int, string> completedParts,
        DateTimeOffset? createdAtUtc,
        ObjectLockMode? lockMode,
        DateTime? retainUntil,
        CancellationToken cancellationToken)
    {
        var sourceLength = fileInfo.Length;
        if (uploadId is null)
        {
            var initiateRequest = new InitiateMultipartUploadRequest
            {
                BucketName = connection.BucketName,
                Key = objectKey
            };
            if (lockMode is not null)
            {
                initiateRequest.ObjectLockMode = lockMode;
                initiateRequest.ObjectLockRetainUntilDate = retainUntil;
            }

            var initiated = await client.InitiateMultipartUploadAsync(initiateRequest, cancellationToken).ConfigureAwait(false);
            uploadId = initiated.UploadId;
        }

        var startedAtUtc = createdAtUtc ?? DateTimeOffset.UtcNow;
        var partCount = (int)((sourceLength + partSizeBytes - 1L) / partSizeBytes);
        var bytesCompleted = completedParts.Keys.Sum(partNumber => PartLength(partNumber, partSizeBytes, sourceLength));
        // Parts finished by an earlier attempt count as progress straight away.
        if (bytesCompleted > 0)
        {
            request.Progress?.Report((double)bytesCompleted / sourceLength);
        }

        var pendingParts = Enumerable.Range(1, partCount).Where(partNumber => !completedParts.ContainsKey(partNumber));
        using var checkpointLock = new SemaphoreSlim(1, 1);
        await Parallel.ForEachAsync(
                pendingParts,
                new ParallelOptions { MaxDegreeOfParallelism = connection.Parallelism, CancellationToken = cancellationToken },
                async (partNumber, partCancellationToken) =>
                {
                    var partLength = PartLength(partNumber, partSizeBytes, sourceLength);
                    var partOffset = (partNumber - 1) * partSizeBytes;
                    // The SDK reads the part's byte range straight from the file, so no part is
                    // buffered in memory.
                    var partRequest = new UploadPartRequest
                    {
                        BucketName = connection.BucketName,
                        Key = objectKey,
                        UploadId = uploadId,
                        PartNumber = partNumber,
                        FilePath = fileInfo.FullName,
                        FilePosition = partOffset,
                        PartSize = partLength,
                        UseChunkEncoding = false
                    };
                    if (lockMode is not null)
                    {
                        partRequest.MD5Digest = await ComputeMd5Async(fileInfo.FullName, partOffset, partLength, partCancellationToken).ConfigureAwait(false);
                    }

                    var partResponse = await client.UploadPartAsync(partRequest, partCancellationToken).ConfigureAwait(false);

                    // The checkpoint is saved after every finished part, so an interruption loses
                    // at most the parts still in flight.
                    await checkpointLock.WaitAsync(CancellationToken.None).ConfigureAwait(false);
                    try
                    {
                        completedParts[partNumber] = partResponse.ETag;
                        bytesCompleted += partLength;
                        request.Progress?.Report((double)bytesCompleted / sourceLength);
                        var state = new Dictionary<string, string>
                        {
                            [UploadIdStateKey] = uploadId,
                            [PartSizeStateKey] = partSizeBytes.ToString(CultureInfo.InvariantCulture)
                        };
                        foreach (var (completedNumber, eTag) in completedParts)
                        {
                            state[PartStateKeyPrefix + completedNumber.ToString(CultureInfo.InvariantCulture)] = eTag;
                        }

                        await resumableUploadState.SaveAsync(
                                new ResumableUploadCheckpoint(
                                    Provider,
                                    request.Target.Id,
                                    objectKey,
                                    request.SourceFilePath,
                                    sourceLength,
                                    fileInfo.LastWriteTimeUtc,
                                    bytesCompleted,
                                    state,
                                    startedAtUtc,
                                    DateTimeOffset.UtcNow),
                                CancellationToken.None)
                            .ConfigureAwait(false);
                    }
                    finally
                    {
                        checkpointLock.Release();
                    }
                })
            .ConfigureAwait(false);

        // Completing the upload with every part in order is what makes the object visible; the
        // checkpoint is deleted only after that succeeds.
        var completeRequest = new CompleteMultipartUploadRequest
        {
            BucketName = connection.BucketName,
            Key = objectKey,
            UploadId = uploadId
        };
        completeRequest.AddPartETags(completedParts.Select(part => new PartETag(part.Key, part.Value)));
        await client.CompleteMultipartUploadAsync(completeRequest, cancellationToken).ConfigureAwait(false);
        await resumableUploadState.DeleteAsync(request.Target.Id, objectKey, cancellationToken).ConfigureAwait(false);
        return $"Object uploaded successfully in {partCount} parts: {objectKey}";
    }

    public async Task<StorageOperationResult> DownloadAsync(
        StorageDownloadRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var connection = ResolveConnection(request.Target);

        if (File.Exists(request.DestinationFilePath) && !request.Overwrite)
        {
            return StorageOperationResult.Failure(
                $"Destination file already exists: {request.DestinationFilePath}",
                request.ObjectKey);
        }

        var objectKey = ResolveObjectKey(connection, request.ObjectKey);
        try
        {
            using var client = CreateClient(connection, request.Target.Transfer);
            using var response = await client.GetObjectAsync(connection.BucketName, objectKey, cancellationToken).ConfigureAwait(false);
            var directory = Path.GetDirectoryName(request.DestinationFilePath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            await using (var destination = new FileStream(
                             request.DestinationFilePath,
                             FileMode.Create,
                             FileAccess.Write,
                             FileShare.None,
                             StorageTransferBuffer.BufferSize,
                             useAsync: true))
            {
                await response.ResponseStream.CopyToAsync(destination, cancellationToken).ConfigureAwait(false);
            }

            return StorageOperationResult.Success(
                $"Object downloaded successfully: {objectKey}",
                objectKey,
                new FileInfo(request.DestinationFilePath).Length);
        }
        catch (AmazonS3Exception exception) when (exception.StatusCode == HttpStatusCode.NotFound)
        {
            return StorageOperationResult.Failure($"Stored object was not found: {objectKey}", objectKey);
        }
        catch (Exception exception) when (IsTransferFailure(exception, cancellationToken))
        {
            return StorageOperationResult.Failure($"S3 download failed: {exception.Message}", objectKey);
        }
    }

    public async Task<StorageOperationResult> DeleteAsync(
        StorageDeleteRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var connection = ResolveConnection(request.Target);
        var objectKey = ResolveObjectKey(connection, request.ObjectKey);

        try
        {
            // S3 answers a delete of a missing key with success, so repeated clean-ups stay
            // idempotent.
            using var client = CreateClient(connection, request.Target.Transfer);
            await client.DeleteObjectAsync(connection.BucketName, objectKey, cancellationToken).ConfigureAwait(false);
            return StorageOperationResult.Success($"Object deleted successfully: {objectKey}", objectKey);
        }
        catch (Exception exception) when (IsTransferFailure(exception, cancellationToken))
        {
            return StorageOperationResult.Failure($"S3 delete failed: {exception.Message}", objectKey);
        }
    }

    public async Task<IReadOnlyCollection<StorageObjectDescriptor>> ListAsync(
        StorageListRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var connection = ResolveConnection(request.Target);
        var prefix = ResolveObjectKey(connection, request.Prefix);
        var descriptors = new List<StorageObjectDescriptor>();

        try
        {
            using var client = CreateClient(connection, request.Target.Transfer);
            var listRequest = new ListObjectsV2Request
            {
                BucketName = connection.BucketName,
                Prefix = string.IsNullOrEmpty(prefix) ? null : prefix
            };

            // Pages are followed until the listing is no longer truncated.
            do
            {
                var response = await client.ListObjectsV2Async(listRequest, cancellationToken).ConfigureAwait(false);
                foreach (var item in response.S3Objects ?? [])
                {
                    descriptors.Add(new StorageObjectDescriptor(
                        item.Key,
                        item.Size ?? 0,
                        item.LastModified is { } lastModified ? new DateTimeOffset(lastModified.ToUniversalTime()) : null,
                        item.ETag));
                }

                listRequest.ContinuationToken = response.IsTruncated == true ? response.NextContinuationToken : null;
            }
            while (!string.IsNullOrEmpty(listRequest.ContinuationToken));
        }
        catch (Exception exception) when (IsTransferFailure(exception, cancellationToken))
        {
            throw new InvalidOperationException($"S3 list operation failed: {exception.Message}", exception);
        }

        return descriptors;
    }

    /// <summary>
    /// A server-side copy needs both targets on S3-style storage behind the same endpoint, since
    /// the copy is one request to the destination's server reading the source bucket there.
    /// </summary>
    public bool SupportsServerSideCopy(StorageTargetOptions source, StorageTargetOptions destination)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(destination);
        if (!IsS3Kind(source.Provider) || !IsS3Kind(destination.Provider))
        {
            return false;
        }

        var sourceConnection = ResolveConnection(source, anyS3Kind: true, requireBucket: false);
        var destinationConnection = ResolveConnection(destination, anyS3Kind: true, requireBucket: false);
        return string.Equals(
                   sourceConnection.ServiceUrl?.TrimEnd('/'),
                   destinationConnection.ServiceUrl?.TrimEnd('/'),
                   StringComparison.OrdinalIgnoreCase) &&
               string.Equals(sourceConnection.Region, destinationConnection.Region, StringComparison.OrdinalIgnoreCase);
    }

    public async Task<StorageOperationResult> CopyAsync(
        StorageCopyRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var sourceConnection = ResolveConnection(request.Source, anyS3Kind: true);
        var destinationConnection = ResolveConnection(request.Destination, anyS3Kind: true);
        var sourceKey = ResolveObjectKey(sourceConnection, request.SourceObjectKey);
        var destinationKey = ResolveObjectKey(destinationConnection, request.DestinationObjectKey);

        try
        {
            // The copy runs with the destination's credentials, which must be able to read the
            // source object.
            using var client = CreateClient(destinationConnection, request.Destination.Transfer);
            // The SDK escapes every '/' of x-amz-copy-source; S3 also takes the documented form
            // with plain slashes between bucket and key segments, which servers that decode the
            // header piecewise need. The header is changed before the request is signed.
            client.BeforeRequestEvent += (_, args) =>
            {
                if (args is WebServiceRequestEventArgs { Headers: { } headers } &&
                    headers.TryGetValue("x-amz-copy-source", out var copySource))
                {
                    headers["x-amz-copy-source"] = copySource.Replace("%2F", "/", StringComparison.OrdinalIgnoreCase);
                }
            };
            var copyRequest = new CopyObjectRequest
            {
                SourceBucket = sourceConnection.BucketName,
                SourceKey = sourceKey,
                DestinationBucket = destinationConnection.BucketName,
                DestinationKey = destinationKey
            };
            var lockNote = ResolveObjectLock(request.Destination.S3Compatible, out var lockMode, out var retainUntil);
            if (lockMode is not null)
            {
                copyRequest.ObjectLockMode = lockMode;
                copyRequest.ObjectLockRetainUntilDate = retainUntil;
            }

            await client.CopyObjectAsync(copyRequest, cancellationToken).ConfigureAwait(false);
            var message = $"Object copied on the server: {sourceConnection.BucketName}/{sourceKey} -> {destinationConnection.BucketName}/{destinationKey}";
            return StorageOperationResult.Success(lockNote is null ? message : $"{message} ({lockNote})", destinationKey);
        }
        catch (Exception exception) when (IsTransferFailure(exception, cancellationToken))
        {
            return StorageOperationResult.Failure($"S3 server-side copy failed: {exception.Message}", destinationKey);
        }
    }

    /// <summary>
    /// Builds the connection for a target. Platform- and provisioning-managed targets use the
    /// provisioning storage endpoint, keys, SSL flag and chunk settings when that file provides
    /// enabled settings; the target's own bucket wins over the provisioning bucket when set. A copy
    /// may name targets of any S3-style kind; every other operation needs this instance's kind.
    /// Comparing endpoints for a server-side copy needs no bucket.
    /// </summary>
    private S3Connection ResolveConnection(StorageTargetOptions target, bool anyS3Kind = false, bool requireBucket = true)
    {
        if (anyS3Kind ? !IsS3Kind(target.Provider) : target.Provider != Provider)
        {
            throw new InvalidOperationException(
                $"Storage target provider mismatch. Expected {Provider} but received {target.Provider}.");
        }

        var options = target.S3Compatible;
        var transfer = target.Transfer ?? new TransferOptions();
        var provisioning = target.IsPlatformManaged || target.IsProvisioningManaged
            ? provisioningSettingsReader.TryReadStorageSettings()
            : null;

        S3Connection connection;
        if (provisioning is { Enabled: true } && !string.IsNullOrWhiteSpace(provisioning.Endpoint))
        {
            connection = new S3Connection(
                BuildServiceUrl(provisioning.Endpoint, provisioning.UseSsl),
                options.Region.Trim(),
                string.IsNullOrWhiteSpace(options.BucketName) ? provisioning.BucketName.Trim() : options.BucketName.Trim(),
                options.Prefix,
                provisioning.AccessKey.Trim(),
                provisioning.SecretKey,
                ForcePathStyle: true,
                MultipartThresholdBytes: Math.Max(0, provisioning.ChunkedUploadThresholdMb) * OneMiB,
                PartSizeBytes: Math.Max(1, provisioning.MultipartChunkSizeMb) * OneMiB,
                Parallelism: Math.Max(1, provisioning.ParallelUploadCount));
        }
        else
        {
            var serviceUrl = string.IsNullOrWhiteSpace(options.ServiceUrl)
                ? DefaultServiceUrl(target.Provider, options.Region.Trim(), options.UseSsl)
                : BuildServiceUrl(options.ServiceUrl, options.UseSsl);
            if (serviceUrl is null && target.Provider != StorageProviderKind.AwsS3)
            {
                throw new InvalidOperationException($"S3 uyumlu depolama için uç nokta (endpoint) adresi gereklidir: {target.Provider}.");
            }

            if (serviceUrl is null && string.IsNullOrWhiteSpace(options.Region))
            {
                throw new InvalidOperationException("AWS S3 için bölge (region) gereklidir.");
            }

            connection = new S3Connection(
                serviceUrl,
                options.Region.Trim(),
                options.BucketName.Trim(),
                options.Prefix,
                options.AccessKeyId.Trim(),
                options.SecretAccessKey,
                options.ForcePathStyle,
                // Without chunked upload only files above the single-put limit go multipart.
                MultipartThresholdBytes: transfer.UseChunkedUpload ? 0 : long.MaxValue,
                PartSizeBytes: Math.Max(1, transfer.MultipartSizeMegabytes) * OneMiB,
                Parallelism: Math.Max(1, transfer.MaxParallelism));
        }

        if (requireBucket && string.IsNullOrWhiteSpace(connection.BucketName))
        {
            throw new InvalidOperationException("S3 bucket name must not be empty.");
        }

        if (string.IsNullOrWhiteSpace(connection.AccessKeyId) || string.IsNullOrEmpty(connection.SecretAccessKey))
        {
            throw new InvalidOperationException("S3 access key and secret key are required.");
        }

        return connection;
    }

    /// <summary>
    /// Providers whose capability entry needs no endpoint are reached through their public
    /// regional endpoint; AWS itself is addressed through the SDK's region table (null here).
    /// </summary>
    private static string? DefaultServiceUrl(StorageProviderKind provider, string region, bool useSsl)
    {
        if (string.IsNullOrWhiteSpace(region))
        {
            return null;
        }

        var host = provider switch
        {
            StorageProviderKind.Wasabi => $"s3.{region}.wasabisys.com",
            StorageProviderKind.BackblazeB2 => $"s3.{region}.backblazeb2.com",
            StorageProviderKind.DigitalOceanSpaces => $"{region}.digitaloceanspaces.com",
            StorageProviderKind.IbmCloudObjectStorage => $"s3.{region}.cloud-object-storage.appdomain.cloud",
            _ => null
        };
        return host is null ? null : BuildServiceUrl(host, useSsl);
    }

    /// <summary>
    /// A full URL is kept as given; a bare host (and port) gets http or https by the SSL flag.
    /// </summary>
    private static string BuildServiceUrl(string endpoint, bool useSsl)
    {
        var trimmed = endpoint.Trim();
        return Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            ? uri.ToString()
            : (useSsl ? "https://" : "http://") + trimmed;
    }

    /// <summary>
    /// Uploads are sent as plain signed bodies, not aws-chunked streams, which not every
    /// S3-compatible server decodes.
    /// </summary>
    private static AmazonS3Client CreateClient(S3Connection connection, TransferOptions? transfer)
    {
        var config = new AmazonS3Config
        {
            ForcePathStyle = connection.ForcePathStyle,
            Timeout = TimeSpan.FromSeconds(Math.Max(1, transfer?.TimeoutSeconds ?? 300)),
            MaxErrorRetry = Math.Max(0, transfer?.RetryCount ?? 5),
            // Checksums only where the operation requires them: many S3-compatible servers do not
            // accept the SDK's default trailing checksums.
            RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
            ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
        };

        if (connection.ServiceUrl is null)
        {
            config.RegionEndpoint = RegionEndpoint.GetBySystemName(connection.Region);
        }
        else
        {
            config.ServiceURL = connection.ServiceUrl;
            // Custom endpoints sign with the configured region, or us-east-1 as most of them expect.
            config.AuthenticationRegion = string.IsNullOrWhiteSpace(connection.Region) ? "us-east-1" : connection.Region;
        }

        return new AmazonS3Client(new BasicAWSCredentials(connection.AccessKeyId, connection.SecretAccessKey), config);
    }

    /// <summary>
    /// Object lock is requested only when the target asks for it with a positive retention.
    /// Unlocked maps to governance mode, which privileged users may lift; every other mode to
    /// compliance mode. Returns a note when a mode is set without a retention period.
    /// </summary>
    private static string? ResolveObjectLock(S3CompatibleStorageOptions options, out ObjectLockMode? mode, out DateTime? retainUntil)
    {
        mode = null;
        retainUntil = null;
        if (options.ImmutabilityMode == StorageImmutabilityMode.Disabled)
        {
            return null;
        }

        if (options.RetentionDays is null or <= 0)
        {
            return "Not: nesne kilidi için saklama süresi girilmediğinden kilit uygulanmadı.";
        }

        mode = options.ImmutabilityMode == StorageImmutabilityMode.Unlocked
            ? ObjectLockMode.Governance
            : ObjectLockMode.Compliance;
        retainUntil = DateTime.UtcNow.AddDays(options.RetentionDays.Value);
        return null;
    }

    /// <summary>
    /// Base64 MD5 of a byte range of the file, the Content-MD5 header value.
    /// </summary>
    private static async Task<string> ComputeMd5Async(string filePath, long offset, long length, CancellationToken cancellationToken)
    {
        using var md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
        await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, StorageTransferBuffer.BufferSize, useAsync: true);
        stream.Seek(offset, SeekOrigin.Begin);
        var buffer = new byte[StorageTransferBuffer.BufferSize];
        var remaining = length;
        while (remaining > 0)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, remaining)), cancellationToken).ConfigureAwait(false);
            if (read <= 0)
            {
                break;
            }

            md5.AppendData(buffer, 0, read);
            remaining -= read;
        }

        return Convert.ToBase64String(md5.GetHashAndReset());
    }

    private static async Task<bool> ObjectExistsAsync(IAmazonS3 client, string bucketName, string objectKey, CancellationToken cancellationToken)
    {
        try
        {
            await client.GetObjectMetadataAsync(bucketName, objectKey, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (AmazonS3Exception exception) when (exception.StatusCode == HttpStatusCode.NotFound)
        {
            return false;
        }
    }

    /// <summary>
    /// The part size grows past the configured one when the file would otherwise need more than
    /// 10,000 parts, and stays within S3's 5 MiB to 5 GiB part limits.
    /// </summary>
    private static long ComputePartSize(long configuredPartSizeBytes, long sourceLength)
    {
        var minimumForCount = (sourceLength + MaximumPartCount - 1L) / MaximumPartCount;
        return Math.Clamp(Math.Max(configuredPartSizeBytes, minimumForCount), MinimumPartSizeBytes, MaximumPartSizeBytes);
    }

    private static long PartLength(int partNumber, long partSizeBytes, long sourceLength)
        => Math.Min(partSizeBytes, sourceLength - ((partNumber - 1) * partSizeBytes));

    /// <summary>
    /// Service errors, network errors and SDK timeouts are reported as failures; the caller's own
    /// cancellation still propagates.
    /// </summary>
    private static bool IsTransferFailure(Exception exception, CancellationToken cancellationToken)
        => exception is AmazonServiceException or AmazonClientException or HttpRequestException or IOException ||
           (exception is OperationCanceledException && !cancellationToken.IsCancellationRequested);

    private static bool IsS3Kind(StorageProviderKind provider)
        => provider is not (StorageProviderKind.LocalFileSystem
            or StorageProviderKind.NetworkShare
            or StorageProviderKind.AzureBlobStorage
            or StorageProviderKind.GoogleDrive
            or StorageProviderKind.OneDriveBusiness
            or StorageProviderKind.OneDrivePersonal);

    /// <summary>
    /// Same rule as Azure's blob prefix: the key goes under the target's prefix unless it already
    /// starts with it, and an empty key stands for the prefix and its slash, so a listing stays
    /// inside the base folder.
    /// </summary>
    private static string ResolveObjectKey(S3Connection connection, string? requestedKey)
    {
        var basePrefix = (connection.Prefix ?? string.Empty).Trim('/');
        var normalizedKey = (requestedKey ?? string.Empty).Trim('/');
        if (string.IsNullOrEmpty(basePrefix) ||
            normalizedKey.StartsWith(basePrefix + "/", StringComparison.Ordinal) ||
            normalizedKey.Equals(basePrefix, StringComparison.Ordinal))
        {
            return normalizedKey;
        }

        return string.IsNullOrEmpty(normalizedKey) ? basePrefix + "/" : $"{basePrefix}/{normalizedKey}";
    }

    private sealed record S3Connection(
        string? ServiceUrl,
        string Region,
        string BucketName,
        string? Prefix,
        string AccessKeyId,
        string SecretAccessKey,
        bool ForcePathStyle,
        long MultipartThresholdBytes,
        long PartSizeBytes,
        int Parallelism);
}
