/*
 * Stores backup files in one OneDrive folder through Microsoft Graph and signs the user in with
 * MSAL. ConnectAsync runs an interactive sign-in and returns the serialized MSAL token cache as
 * Base64. Every other operation calls AcquireAccessTokenAsync, which decodes that cache from the
 * target's RefreshToken field, gets a token silently and writes the refreshed cache, access token
 * and expiry back onto the target options. Item URLs are built from GetParentSegment plus the
 * escaped file name, so only the last segment of an object key is used. Non-empty uploads go
 * through a Graph upload session whose URL is kept as a checkpoint in the injected resumable
 * upload state, so a later call for the same target and key can continue where the session
 * stopped.
 */
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;
using Microsoft.Identity.Client;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calritix.Backup.Infrastructure.Storage;

public sealed class OneDriveStorageProvider : IStorageProvider, IInteractiveStorageAuthenticator
{
    /// <summary>
    /// Client id that BuildPublicClientApplication uses when the target's options leave ClientId
    /// blank.
    /// </summary>
    private const string DefaultClientId = "REPLACE_WITH_AZURE_AD_APPLICATION_CLIENT_ID";

    /// <summary>
    /// Base for all item URLs built here; TestAsync and TryResolveAccountLabelFromGraphAsync spell
    /// out the same drive URL in full.
    /// </summary>
    private const string GraphBaseUrl = "https://graph.microsoft.com/v1.0";

    /// <summary>
    /// Session chunks are sized in whole multiples of this 327,680-byte unit; see the chunk size
    /// calculation in UploadWithResumableSessionAsync for worked numbers.
    /// </summary>
    private const int ChunkAlignmentBytes = 320 * 1024;

    /// <summary>
    /// Key under which the upload session URL is written into a checkpoint's ProviderState and read
    /// back when resuming.
    /// </summary>
    private const string UploadUrlStateKey = "uploadUrl";

    /// <summary>
    /// The same scope list is used for the interactive sign-in and for every silent token request.
    /// </summary>
    private static readonly string[] Scopes = ["Files.ReadWrite"];

        /// <summary>
        /// Checkpoints keyed by target id and object key; only the resumable upload path reads or
        /// writes them.
        /// </summary>
        private readonly IResumableUploadState resumableUploadState;

        /// <summary>
        /// One client for all instances and targets, so no default headers are set on it; each
        /// request carries its own bearer token through CreateRequest.
        /// </summary>
        private static readonly HttpClient SharedHttpClient = new();

        /// <summary>
        /// Web defaults match property names case-insensitively; the response classes below also
        /// pin their JSON names explicitly.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

        public OneDriveStorageProvider(StorageProviderKind provider, IResumableUploadState resumableUploadState)
        {
            Provider = provider;
            this.resumableUploadState = resumableUploadState;
        }

    public StorageProviderKind Provider { get; }

    /// <summary>
    /// Checks the connection in three steps: read the signed-in user's drive, write an empty probe
    /// file into the target folder, then delete it. The first two steps throw
    /// InvalidOperationException with the status code and body on a non-success status; the delete
    /// is best effort.
    /// </summary>
    public async Task TestAsync(StorageTargetOptions target, CancellationToken cancellationToken = default)
    {
        var accessToken = await AcquireAccessTokenAsync(target, cancellationToken).ConfigureAwait(false);
        using (var request = CreateRequest(HttpMethod.Get, "https://graph.microsoft.com/v1.0/me/drive", accessToken))
        using (var response = await SharedHttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
        {
            if (!response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                throw new InvalidOperationException($"OneDrive connection test failed ({(int)response.StatusCode}): {responseContent}");
            }
        }

        var parentSegment = GetParentSegment(target.CloudDrive);
        // The GUID in "N" format is 32 hex digits with no dashes, so every test writes a fresh
        // name and never collides with a probe left behind earlier.
        var probeName = $".calritix-backup-test-{Guid.NewGuid():N}.tmp";
        // Graph path addressing: the parent segment followed by ":/name" names a child item, and a
        // further ":/content" addresses its bytes.
        var testItemMetadataUrl = GraphBaseUrl + parentSegment + ":/" + Uri.EscapeDataString(probeName);
        var testItemUploadUrl = testItemMetadataUrl + ":/content";

        using (var emptyContent = new ByteArrayContent(Array.Empty<byte>()))
        {
            emptyContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            using (var request = CreateRequest(HttpMethod.Put, testItemUploadUrl, accessToken))
            {
                request.Content = emptyContent;
                using (var response = await SharedHttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                        throw new InvalidOperationException($"OneDrive klasörü görülebiliyor ama yazma testi başarısız oldu ({(int)response.StatusCode}): {responseContent}");
                    }
                }
            }
        }

        // Any failure of the delete other than cancellation is swallowed, and its status code is
        // not checked, so a probe file that cannot be removed does not fail the test.
        try
        {
            using (var request = CreateRequest(HttpMethod.Delete, testItemMetadataUrl, accessToken))
            using (await SharedHttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Runs an interactive MSAL sign-in and captures the token cache it produces. The snapshot
    /// starts empty (null initial cache) and must be attached before AcquireTokenInteractive, so
    /// its after-access callback records what MSAL writes. Every exception, including cancellation,
    /// is turned into a failure result rather than thrown.
    /// </summary>
    public async Task<StorageAuthenticationResult> ConnectAsync(
        StorageTargetOptions target,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var cloudDrive = target.CloudDrive;
            var app = BuildPublicClientApplication(cloudDrive);
            var tokenCache = new TokenCacheSnapshot(app.UserTokenCache, null);
            var result = await app.AcquireTokenInteractive(Scopes).ExecuteAsync(cancellationToken).ConfigureAwait(false);
            // AcquireAccessTokenAsync reads a Base64 MSAL cache of exactly this form from
            // CloudDrive.RefreshToken.
            var serializedCache = tokenCache.SerializeMsalV3();
            var tokenCacheBase64 = Convert.ToBase64String(serializedCache);
            var accountLabel = result.Account?.Username;

            // The label falls back in order: MSAL account username, then the drive owner's email
            // or display name from Graph, then the literal "OneDrive".
            if (string.IsNullOrWhiteSpace(accountLabel))
            {
                accountLabel = await TryResolveAccountLabelFromGraphAsync(result.AccessToken, cancellationToken).ConfigureAwait(false);
            }

            return StorageAuthenticationResult.Success(
                string.IsNullOrWhiteSpace(accountLabel) ? "OneDrive" : accountLabel!,
                result.AccessToken,
                tokenCacheBase64,
                result.ExpiresOn,
                "Bağlantı başarılı."
            );
        }
        catch (MsalException exception)
        {
            // Both catch blocks produce the same message; MSAL errors are split out only by type.
            return StorageAuthenticationResult.Failure($"OneDrive sign-in failed: {exception.Message}");
        }
        catch (Exception exception)
        {
            return StorageAuthenticationResult.Failure($"OneDrive sign-in failed: {exception.Message}");
        }
    }

    /// <summary>
    /// Validates the request, optionally checks for a name clash, then picks a single empty PUT or
    /// a resumable session. Only the file name part of ObjectKey is used, so "backups/2/db.bak" is
    /// stored as "db.bak" directly in the target folder. Every exception, including token errors
    /// and cancellation, becomes a failure result.
    /// </summary>
    public async Task<StorageOperationResult> UploadAsync(StorageUploadRequest request, CancellationToken cancellationToken = default)
    {
        try
        {
            var accessToken = await AcquireAccessTokenAsync(request.Target, cancellationToken).ConfigureAwait(false);
            var fileName = Path.GetFileName(request.ObjectKey);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return StorageOperationResult.Failure("Object key does not resolve to a valid file name.", objectKey: request.ObjectKey);
            }

            if (!File.Exists(request.SourceFilePath))
            {
                return StorageOperationResult.Failure($"Source file not found: {request.SourceFilePath}", objectKey: request.ObjectKey);
            }

            var parentSegment = GetParentSegment(request.Target.CloudDrive);
            var itemMetadataUrl = GraphBaseUrl + parentSegment + ":/" + Uri.EscapeDataString(fileName);

            // Only a 200 from the metadata GET counts as a clash; a 404 or any other status lets
            // the upload continue. Non-empty uploads still create their session with the "fail"
            // conflict behavior when Overwrite is off.
            if (!request.Overwrite)
            {
                using (var probeRequest = CreateRequest(HttpMethod.Get, itemMetadataUrl, accessToken))
                using (var probeResponse = await SharedHttpClient.SendAsync(probeRequest, cancellationToken).ConfigureAwait(false))
                {
                    if (probeResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return StorageOperationResult.Failure("A file with this name already exists in the target OneDrive folder.", objectKey: request.ObjectKey);
                    }
                }
            }

            var fileInfo = new FileInfo(request.SourceFilePath);

            // A zero-length file cannot go through the session path: its resume offset 0 is
            // already ≥ the length 0, so that path would report success without writing anything.
            if (fileInfo.Length == 0)
            {
                return await UploadEmptyFileAsync(request, accessToken, itemMetadataUrl, cancellationToken).ConfigureAwait(false);
            }

            return await UploadWithResumableSessionAsync(request, accessToken, itemMetadataUrl, fileInfo, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            return StorageOperationResult.Failure($"OneDrive upload failed: {exception.Message}", objectKey: request.ObjectKey);
        }
    }

    /// <summary>
    /// Writes an empty body with a single authenticated PUT to the item's ":/content" URL and
    /// reports 0 bytes; an HTTP error is returned as a failure with the status and body.
    /// </summary>
    private static async Task<StorageOperationResult> UploadEmptyFileAsync(
            StorageUploadRequest request,
            string accessToken,
            string itemMetadataUrl,
            CancellationToken cancellationToken)
    {
        using (var content = new ByteArrayContent(Array.Empty<byte>()))
        {
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var uploadUrl = itemMetadataUrl + ":/content";

            using (var uploadRequest = CreateRequest(HttpMethod.Put, uploadUrl, accessToken))
            {
                uploadRequest.Content = content;

                using (var uploadResponse = await SharedHttpClient.SendAsync(uploadRequest, cancellationToken).ConfigureAwait(false))
                {
                    if (!uploadResponse.IsSuccessStatusCode)
                    {
                        var errorContent = await uploadResponse.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                        return StorageOperationResult.Failure($"OneDrive upload failed ({(int)uploadResponse.StatusCode}): {errorContent}", objectKey: request.ObjectKey);
                    }

                    return StorageOperationResult.Success("File uploaded to OneDrive.", request.ObjectKey, 0);
                }
            }
        }
    }

    /// <summary>
    /// Resumes from a saved session when the checkpoint matches the file's length and last-write
    /// time and Graph still reports an offset for it; otherwise it clears the checkpoint and opens
    /// a new session. It then PUTs chunks with Content-Range headers, saving a checkpoint after
    /// each accepted intermediate chunk and deleting it on completion or when the session is
    /// reported dead.
    /// </summary>
    private async Task<StorageOperationResult> UploadWithResumableSessionAsync(
        StorageUploadRequest request,
        string accessToken,
        string itemMetadataUrl,
        FileInfo fileInfo,
        CancellationToken cancellationToken)
    {
        // Length and timestamp are taken once; a checkpoint must match both, so a file changed
        // between runs starts a new session instead of appending new bytes to an old one.
        var sourceLength = fileInfo.Length;
        var sourceLastWriteUtc = fileInfo.LastWriteTimeUtc;

        var existingCheckpoint = await resumableUploadState
            .FindAsync(request.Target.Id, request.ObjectKey, cancellationToken)
            .ConfigureAwait(false);

        string? uploadUrl = null;
        long resumeOffset = 0;

        if (existingCheckpoint is not null
            && existingCheckpoint.MatchesSourceFile(sourceLength, sourceLastWriteUtc)
            && existingCheckpoint.ProviderState.TryGetValue(UploadUrlStateKey, out var savedUploadUrl)
            && !string.IsNullOrWhiteSpace(savedUploadUrl))
        {
            // The resume offset comes from the session's own status, not from the checkpoint's
            // saved byte count, so it reflects what the server actually holds.
            var knownBytesCompleted = await TryGetResumableSessionOffsetAsync(savedUploadUrl, sourceLength, cancellationToken)
                .ConfigureAwait(false);

            if (knownBytesCompleted is { } sessionOffset)
            {
                uploadUrl = savedUploadUrl;
                resumeOffset = sessionOffset;
            }
        }

        // Still null when there is no usable checkpoint or the session status could not be read.
        // Clearing existingCheckpoint also makes createdAtUtc restart at now.
        if (uploadUrl is null)
        {
            existingCheckpoint = null;
            await resumableUploadState.DeleteAsync(request.Target.Id, request.ObjectKey, cancellationToken).ConfigureAwait(false);

            uploadUrl = await CreateUploadSessionAsync(request, accessToken, itemMetadataUrl, cancellationToken)
                .ConfigureAwait(false);
            resumeOffset = 0;
        }

        // An offset equal to the length happens when the session reports no remaining ranges; the
        // upload is treated as finished without sending a chunk.
        if (resumeOffset >= sourceLength)
        {
            await resumableUploadState.DeleteAsync(request.Target.Id, request.ObjectKey, cancellationToken).ConfigureAwait(false);
            return StorageOperationResult.Success("File uploaded to OneDrive.", request.ObjectKey, sourceLength);
        }

        // Keeps the first checkpoint's creation time across resumes of the same session.
        var createdAtUtc = existingCheckpoint?.CreatedAtUtc ?? DateTimeOffset.UtcNow;
        // With chunking off and the file within the provider's single-PUT limit, the whole file is
        // one chunk; a null limit means no cap. Otherwise the configured megabytes are rounded
        // down to whole 327,680-byte units, with at least one unit: 1 MB gives 1,048,576 / 327,680
        // = 3 units = 983,040 bytes, 10 MB gives exactly 32 units, and 0 MB gives 327,680.
        var chunkSize = request.Target.Transfer.UseChunkedUpload || sourceLength > (StorageProviderChunkingLimits.GetMaximumSinglePutBytes(Provider) ?? long.MaxValue)
            ? Math.Max(ChunkAlignmentBytes, request.Target.Transfer.MultipartSizeMegabytes * 1024 * 1024 / ChunkAlignmentBytes * ChunkAlignmentBytes)
            : sourceLength;

        await using var source = File.OpenRead(request.SourceFilePath);
        // Positions the stream so the first byte read is the byte at rangeStart for the session.
        source.Seek(resumeOffset, SeekOrigin.Begin);

        // One buffer of the chunk size is reused for every chunk.
        var buffer = new byte[chunkSize];
        var bytesCompleted = resumeOffset;

        while (bytesCompleted < sourceLength)
        {
            var remaining = sourceLength - bytesCompleted;
            // Only the last chunk is smaller: a 2,000,000-byte file with 983,040-byte chunks sends
            // 983,040, 983,040 and then 33,920 bytes.
            var bytesToRead = (int)Math.Min(buffer.Length, remaining);
            // ReadAtLeastAsync keeps reading until bytesToRead bytes arrive; with
            // throwOnEndOfStream false it returns fewer at end of stream instead of throwing.
            var bytesRead = await source.ReadAtLeastAsync(
                    buffer.AsMemory(0, bytesToRead),
                    bytesToRead,
                    throwOnEndOfStream: false,
                    cancellationToken)
                .ConfigureAwait(false);

            // A short or empty read means the file shrank since its length was taken. The session
            // then stays incomplete, so the upload fails instead of reporting the original length.
            if (bytesRead <= 0)
            {
                throw new IOException(
                    $"Source file '{request.SourceFilePath}' became shorter than {sourceLength} bytes during the upload.");
            }

            var rangeStart = bytesCompleted;
            // Content-Range ends are inclusive, so the first chunk of the 2,000,000-byte example
            // is sent as "bytes 0-983039/2000000".
            var rangeEnd = bytesCompleted + bytesRead - 1;

            using var chunkContent = new ByteArrayContent(buffer, 0, bytesRead);
            chunkContent.Headers.ContentLength = bytesRead;
            chunkContent.Headers.ContentRange = new ContentRangeHeaderValue(rangeStart, rangeEnd, sourceLength);

            // Built directly rather than through CreateRequest, so no bearer header is sent to the
            // session URL.
            using var chunkRequest = new HttpRequestMessage(HttpMethod.Put, uploadUrl) { Content = chunkContent };
            using var chunkResponse = await SharedHttpClient.SendAsync(chunkRequest, cancellationToken).ConfigureAwait(false);

            // These three statuses are taken as a dead session: the checkpoint is deleted so the
            // next call opens a fresh session instead of retrying the same URL.
            if (chunkResponse.StatusCode is System.Net.HttpStatusCode.Gone or System.Net.HttpStatusCode.BadRequest or System.Net.HttpStatusCode.NotFound)
            {
                await resumableUploadState.DeleteAsync(request.Target.Id, request.ObjectKey, cancellationToken)
                    .ConfigureAwait(false);

                var expiredContent = await chunkResponse.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                return StorageOperationResult.Failure(
                    $"OneDrive resumable upload session expired or is invalid ({(int)chunkResponse.StatusCode}): {expiredContent}",
                    objectKey: request.ObjectKey);
            }

            // Other failures leave the checkpoint from the previous chunk in place, so a later
            // call can resume from it.
            if (!chunkResponse.IsSuccessStatusCode)
            {
                var errorContent = await chunkResponse.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                return StorageOperationResult.Failure(
                    $"OneDrive upload failed ({(int)chunkResponse.StatusCode}): {errorContent}",
                    objectKey: request.ObjectKey);
            }

            bytesCompleted += bytesRead;
            // Reports the completed fraction, e.g. 983,040 / 2,000,000 ≈ 0.49 after the first
            // chunk of the example.
            request.Progress?.Report(sourceLength <= 0 ? 1.0 : (double)bytesCompleted / sourceLength);

            // 200 or 201 means the item is complete; any other success status is taken as an
            // intermediate acknowledgement and the loop continues.
            if (chunkResponse.StatusCode is System.Net.HttpStatusCode.OK or System.Net.HttpStatusCode.Created)
            {
                break;
            }

            // Saved after every intermediate chunk with the session URL and bytes completed, so a
            // crash or cancellation after this point can resume from here.
            await resumableUploadState.SaveAsync(
                new ResumableUploadCheckpoint(
                    Provider,
                    request.Target.Id,
                    request.ObjectKey,
                    request.SourceFilePath,
                    sourceLength,
                    sourceLastWriteUtc,
                    bytesCompleted,
                    new Dictionary<string, string> { [UploadUrlStateKey] = uploadUrl },
                    createdAtUtc,
                    DateTimeOffset.UtcNow),
                cancellationToken).ConfigureAwait(false);
        }

        // Reached once the final chunk is accepted; the checkpoint is no longer needed.
        await resumableUploadState.DeleteAsync(request.Target.Id, request.ObjectKey, cancellationToken).ConfigureAwait(false);

        return StorageOperationResult.Success("File uploaded to OneDrive.", request.ObjectKey, sourceLength);
    }

    /// <summary>
    /// POSTs to the item's createUploadSession endpoint with conflict behavior "replace" when
    /// Overwrite is set and "fail" otherwise. It throws on an error status or a missing upload URL,
    /// which UploadAsync turns into a failure result.
    /// </summary>
    private static async Task<string> CreateUploadSessionAsync(
            StorageUploadRequest request,
            string accessToken,
            string itemMetadataUrl,
            CancellationToken cancellationToken)
    {
        var sessionUrl = itemMetadataUrl + ":/createUploadSession";

        var conflictBehavior = request.Overwrite ? "replace" : "fail";

        using var sessionRequest = CreateRequest(HttpMethod.Post, sessionUrl, accessToken);
        // Serializes as {"item":{"@microsoft.graph.conflictBehavior":"fail"}}; a dictionary is
        // used because that key contains characters no C# property name can hold.
        sessionRequest.Content = JsonContent.Create(new
        {
            item = new Dictionary<string, string>
            {
                ["@microsoft.graph.conflictBehavior"] = conflictBehavior,
            },
        });

        using var sessionResponse = await SharedHttpClient.SendAsync(sessionRequest, cancellationToken).ConfigureAwait(false);

        if (!sessionResponse.IsSuccessStatusCode)
        {
            var errorContent = await sessionResponse.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            throw new InvalidOperationException(
                $"OneDrive createUploadSession failed ({(int)sessionResponse.StatusCode}): {errorContent}");
        }

        var payload = await JsonSerializer
            .DeserializeAsync<UploadSessionResponse>(
                await sessionResponse.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false),
                JsonOptions,
                cancellationToken)
            .ConfigureAwait(false);

        if (string.IsNullOrWhiteSpace(payload?.UploadUrl))
        {
            throw new InvalidOperationException("OneDrive createUploadSession response did not include an upload URL.");
        }

        return payload.UploadUrl;
    }

    /// <summary>
    /// Asks the session URL how far it has got. It returns the start of the first expected range,
    /// the full length when no ranges remain, and null when the session is unusable for any reason,
    /// including exceptions. A null result makes the caller start a new session.
    /// </summary>
    private static async Task<long?> TryGetResumableSessionOffsetAsync(
        string uploadUrl,
        long sourceLength,
        CancellationToken cancellationToken)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, uploadUrl);
            using var response = await SharedHttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var payload = await JsonSerializer
                .DeserializeAsync<UploadSessionStatusResponse>(
                    await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false),
                    JsonOptions,
                    cancellationToken)
                .ConfigureAwait(false);

            // An empty list means every byte was received; returning the full length sends the
            // caller down its already-complete branch. A missing list falls through to the null
            // result below.
            if (payload?.NextExpectedRanges is { Count: 0 })
            {
                return sourceLength;
            }

            var firstRange = payload?.NextExpectedRanges?.FirstOrDefault();
            if (string.IsNullOrWhiteSpace(firstRange))
            {
                return null;
            }

            // Only the start of the first range matters: "983040-" or "983040-1999999" both yield
            // 983040.
            var startText = firstRange.Split('-')[0];

            // A start beyond the file's length cannot belong to this file, so the session is not
            // reused.
            if (!long.TryParse(startText, out var start) || start < 0 || start > sourceLength)
            {
                return null;
            }

            return start;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Streams the item's content into the destination file, creating its directory first. Without
    /// Overwrite the file is opened with CreateNew, so a file that appears after the Exists check
    /// makes the open throw, which is reported as a failure. Every exception becomes a failure
    /// result.
    /// </summary>
    public async Task<StorageOperationResult> DownloadAsync(StorageDownloadRequest request, CancellationToken cancellationToken = default)
    {
        try
        {
            var accessToken = await AcquireAccessTokenAsync(request.Target, cancellationToken).ConfigureAwait(false);
            var fileName = Path.GetFileName(request.ObjectKey);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return StorageOperationResult.Failure("Object key does not resolve to a valid file name.", objectKey: request.ObjectKey);
            }

            if (File.Exists(request.DestinationFilePath) && !request.Overwrite)
            {
                return StorageOperationResult.Failure("Destination file already exists.", objectKey: request.ObjectKey);
            }

            var directory = Path.GetDirectoryName(request.DestinationFilePath);

            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var parentSegment = GetParentSegment(request.Target.CloudDrive);
            var contentUrl = $"{GraphBaseUrl}{parentSegment}:/{Uri.EscapeDataString(fileName)}:/content";

            using (var downloadRequest = CreateRequest(HttpMethod.Get, contentUrl, accessToken))
            using (var response = await SharedHttpClient.SendAsync(downloadRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return StorageOperationResult.Failure("File not found in OneDrive.", objectKey: request.ObjectKey);
                }

                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    return StorageOperationResult.Failure($"OneDrive download failed ({(int)response.StatusCode}): {errorContent}", objectKey: request.ObjectKey);
                }

                using (var sourceStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
                await using (var destinationStream = new FileStream(
                        request.DestinationFilePath,
                        request.Overwrite ? FileMode.Create : FileMode.CreateNew,
                        FileAccess.Write))
                {
                    await sourceStream.CopyToAsync(destinationStream, cancellationToken).ConfigureAwait(false);
                }
            }

            // The byte count is read from the written file on disk, not from response headers.
            var bytes = new FileInfo(request.DestinationFilePath).Length;
            return StorageOperationResult.Success("File downloaded from OneDrive.", request.ObjectKey, bytes);
        }
        catch (Exception exception)
        {
            return StorageOperationResult.Failure($"OneDrive download failed: {exception.Message}", objectKey: request.ObjectKey);
        }
    }

    /// <summary>
    /// Deletes the item by name; a 404 counts as success, so deleting an absent file or repeating a
    /// delete is not an error.
    /// </summary>
    public async Task<StorageOperationResult> DeleteAsync(StorageDeleteRequest request, CancellationToken cancellationToken = default)
    {
        try
        {
            var accessToken = await AcquireAccessTokenAsync(request.Target, cancellationToken).ConfigureAwait(false);
            var fileName = Path.GetFileName(request.ObjectKey);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return StorageOperationResult.Failure("Object key does not resolve to a valid file name.", objectKey: request.ObjectKey);
            }

            var parentSegment = GetParentSegment(request.Target.CloudDrive);
            var itemUrl = GraphBaseUrl + parentSegment + ":/" + Uri.EscapeDataString(fileName);

            using (var deleteRequest = CreateRequest(HttpMethod.Delete, itemUrl, accessToken))
            using (var response = await SharedHttpClient.SendAsync(deleteRequest, cancellationToken).ConfigureAwait(false))
            {
                if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return StorageOperationResult.Success("File deleted from OneDrive (or already absent).", request.ObjectKey);
                }

                var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                return StorageOperationResult.Failure($"OneDrive delete failed ({(int)response.StatusCode}): {content}", objectKey: request.ObjectKey);
            }
        }
        catch (Exception exception)
        {
            return StorageOperationResult.Failure($"OneDrive delete failed: {exception.Message}", objectKey: request.ObjectKey);
        }
    }

    /// <summary>
    /// Unlike the other operations, errors here throw instead of returning a failure. A prefix
    /// becomes an OData startswith filter with single quotes doubled, so "it's" becomes
    /// startswith(name,'it''s'). Pages are fetched until no next link remains or a page has no
    /// value list.
    /// </summary>
    public async Task<IReadOnlyCollection<StorageObjectDescriptor>> ListAsync(StorageListRequest request, CancellationToken cancellationToken = default)
    {
        var accessToken = await AcquireAccessTokenAsync(request.Target, cancellationToken).ConfigureAwait(false);

        var parentSegment = GetParentSegment(request.Target.CloudDrive);
        var listUrl = GraphBaseUrl + parentSegment + "/children";

        if (!string.IsNullOrWhiteSpace(request.Prefix))
        {
            var escapedPrefix = request.Prefix!.Replace("'", "''");
            var filter = "startswith(name,'" + escapedPrefix + "')";
            listUrl += "?$filter=" + Uri.EscapeDataString(filter);
        }

        var results = new List<StorageObjectDescriptor>();
        string? nextUrl = listUrl;

        while (!string.IsNullOrWhiteSpace(nextUrl))
        {
            using (var listRequest = CreateRequest(HttpMethod.Get, nextUrl, accessToken))
            using (var response = await SharedHttpClient.SendAsync(listRequest, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    throw new InvalidOperationException($"OneDrive list failed ({(int)response.StatusCode}): {content}");
                }

                var payload = await JsonSerializer
                    .DeserializeAsync<OneDriveChildrenResponse>(await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false), JsonOptions, cancellationToken)
                    .ConfigureAwait(false);

                if (payload?.Value is null)
                {
                    break;
                }

                // Every page of children is read by following the next link. A missing size becomes 0.
                results.AddRange(payload.Value
                    .Select(item => new StorageObjectDescriptor(
                        item.Name,
                        item.Size ?? 0,
                        item.LastModifiedDateTime,
                        item.ETag)));

                nextUrl = payload.NextLink;
            }
        }

        return results;
    }

    /// <summary>
    /// Decodes CloudDrive.RefreshToken from Base64, loads it as the MSAL cache, and takes a token
    /// silently for the first cached account. On success it writes the updated cache, access token
    /// and expiry back onto the options object it was given. Each failure stage throws
    /// InvalidOperationException with its own message.
    /// </summary>
    private static async Task<string> AcquireAccessTokenAsync(StorageTargetOptions target, CancellationToken cancellationToken)
    {
        var cloudDrive = target.CloudDrive;

        if (string.IsNullOrWhiteSpace(cloudDrive.RefreshToken))
        {
            throw new InvalidOperationException("This OneDrive target is not connected yet. Please use interactive sign-in (Connect) first.");
        }

        var app = BuildPublicClientApplication(cloudDrive);

        byte[] tokenCacheBytes;
        try
        {
            tokenCacheBytes = Convert.FromBase64String(cloudDrive.RefreshToken);
        }
        catch (Exception exception)
        {
            throw new InvalidOperationException("The stored OneDrive session could not be decrypted. Please reconnect the account.", exception);
        }

        // Must be attached before GetAccountsAsync, because MSAL reads the cache only through the
        // before-access callback.
        var tokenCache = new TokenCacheSnapshot(app.UserTokenCache, tokenCacheBytes);

        var account = (await app.GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault();

        if (account is null)
        {
            throw new InvalidOperationException("No cached OneDrive account was found. Please reconnect the account.");
        }

        try
        {
            var result = await app.AcquireTokenSilent(Scopes, account).ExecuteAsync(cancellationToken).ConfigureAwait(false);

            // Holds the refreshed cache if MSAL changed it during the silent call, otherwise the
            // bytes loaded above.
            var updatedBytes = tokenCache.SerializeMsalV3();
            cloudDrive.RefreshToken = Convert.ToBase64String(updatedBytes);
            cloudDrive.AccessToken = result.AccessToken;
            cloudDrive.TokenExpiresAtUtc = result.ExpiresOn;

            return result.AccessToken;
        }
        catch (MsalUiRequiredException exception)
        {
            // Only the interaction-required error is rewrapped; other MSAL or network errors
            // propagate as they are.
            throw new InvalidOperationException("The stored OneDrive session has expired and requires interactive sign-in again.", exception);
        }
    }

    /// <summary>
    /// Builds a new MSAL app on each call, so its in-memory cache starts empty and holds only what
    /// a TokenCacheSnapshot loads. A blank tenant uses the "common" authority on the public cloud.
    /// </summary>
    private static IPublicClientApplication BuildPublicClientApplication(CloudDriveStorageOptions cloudDrive)
    {
        var clientId = string.IsNullOrWhiteSpace(cloudDrive.ClientId) ? DefaultClientId : cloudDrive.ClientId;
        var tenantId = string.IsNullOrWhiteSpace(cloudDrive.TenantId) ? "common" : cloudDrive.TenantId;

        return PublicClientApplicationBuilder
            .Create(clientId)
            .WithAuthority(AzureCloudInstance.AzurePublic, tenantId, validateAuthority: true)
            .WithDefaultRedirectUri()
            .Build();
    }

    /// <summary>
    /// A root folder id addresses that item directly; otherwise the drive root is used. With id
    /// "ABC" and file "db.bak", callers produce ".../me/drive/items/ABC:/db.bak".
    /// </summary>
    private static string GetParentSegment(CloudDriveStorageOptions cloudDrive)
    {
        return !string.IsNullOrWhiteSpace(cloudDrive.RootFolderId)
            ? "/me/drive/items/" + Uri.EscapeDataString(cloudDrive.RootFolderId!)
            : "/me/drive/root";
    }

    /// <summary>
    /// Attaches the bearer token per request; the caller owns and disposes the returned message.
    /// </summary>
    private static HttpRequestMessage CreateRequest(HttpMethod method, string url, string accessToken)
    {
        var request = new HttpRequestMessage(method, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return request;
    }

    /// <summary>
    /// Reads the drive owner from Graph, preferring email over display name. Any failure yields
    /// null, so sign-in still succeeds with the generic "OneDrive" label.
    /// </summary>
    private static async Task<string?> TryResolveAccountLabelFromGraphAsync(string? accessToken, CancellationToken cancellationToken)
    {
        try
        {
            using var request = CreateRequest(HttpMethod.Get, "https://graph.microsoft.com/v1.0/me/drive", accessToken!);
            using var response = await SharedHttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var payload = await JsonSerializer
                .DeserializeAsync<DriveResponse>(
                    await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false),
                    JsonOptions,
                    cancellationToken)
                .ConfigureAwait(false);

            return payload?.Owner?.User?.Email ?? payload?.Owner?.User?.DisplayName;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// MSAL reads and writes its token cache only inside the cache access callbacks. This holds the
    /// serialized cache between them: it is loaded before each access and replaced after any access
    /// that changed it, so SerializeMsalV3 returns the cache as MSAL last left it.
    /// </summary>
    private sealed class TokenCacheSnapshot
    {
        /// <summary>
        /// Replaced wholesale whenever MSAL reports a change, never modified in place.
        /// </summary>
        private byte[] serializedCache;

        public TokenCacheSnapshot(ITokenCache tokenCache, byte[]? initialCache)
        {
            serializedCache = initialCache ?? [];
            tokenCache.SetBeforeAccess(args =>
            {
                // An empty snapshot is not deserialized, so a fresh interactive sign-in starts
                // from MSAL's own empty cache.
                if (serializedCache.Length > 0)
                {
                    // Clearing first makes the in-memory cache exactly the snapshot on every
                    // access.
                    args.TokenCache.DeserializeMsalV3(serializedCache, shouldClearExistingCache: true);
                }
            });
            tokenCache.SetAfterAccess(args =>
            {
                if (args.HasStateChanged)
                {
                    serializedCache = args.TokenCache.SerializeMsalV3();
                }
            });
        }

        public byte[] SerializeMsalV3() => serializedCache;
    }

    /// <summary>
    /// One page of a children listing; NextLink is absent on the last page.
    /// </summary>
    private sealed class OneDriveChildrenResponse
    {
        [JsonPropertyName("value")]
        public List<OneDriveItem> Value { get; set; } = [];

        [JsonPropertyName("@odata.nextLink")]
        public string? NextLink { get; set; }
    }

    /// <summary>
    /// Size is nullable because it may be missing from the response; ListAsync turns a missing size
    /// into 0.
    /// </summary>
    private sealed class OneDriveItem
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("size")]
        public long? Size { get; set; }

        [JsonPropertyName("lastModifiedDateTime")]
        public DateTimeOffset? LastModifiedDateTime { get; set; }

        [JsonPropertyName("eTag")]
        public string? ETag { get; set; }
    }

    /// <summary>
    /// Only the owner fields that TryResolveAccountLabelFromGraphAsync reads are mapped.
    /// </summary>
    private sealed class DriveResponse
    {
        [JsonPropertyName("owner")]
        public DriveOwner? Owner { get; set; }
    }

    private sealed class DriveOwner
    {
        [JsonPropertyName("user")]
        public DriveUser? User { get; set; }
    }

    private sealed class DriveUser
    {
        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("displayName")]
        public string? DisplayName { get; set; }
    }

    /// <summary>
    /// Only the upload URL is read from the createUploadSession response.
    /// </summary>
    private sealed class UploadSessionResponse
    {
        [JsonPropertyName("uploadUrl")]
        public string? UploadUrl { get; set; }
    }

    /// <summary>
    /// Session status; ranges are strings such as "983040-" or "983040-1999999", of which only the
    /// first is parsed.
    /// </summary>
    private sealed class UploadSessionStatusResponse
    {
        [JsonPropertyName("nextExpectedRanges")]
        public List<string>? NextExpectedRanges { get; set; }
    }
}
