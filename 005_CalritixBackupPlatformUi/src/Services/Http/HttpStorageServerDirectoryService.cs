/*
 * Talks to the central API's storage server routes for the UI. Each method opens a per-call
 * cancellation source through PrepareClient, which also sets up the injected HttpClient on its
 * first use. It then sends one request whose JSON body comes from a private record, turns a
 * non-success status into InvalidOperationException with the text from PlatformApiErrorReader, and
 * maps the private response records to UI rows through ToRow. Methods that return a row hand back
 * the server's state after the change, including its Version; the others read no body. A caller
 * cancellation or the deadline surfaces as OperationCanceledException.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// The central storage server registry: servers, their status and maintenance, capacity history,
/// assigned tenants and connection tests. Every call throws InvalidOperationException on a missing
/// base address or a non-success response.
/// </summary>
public sealed class HttpStorageServerDirectoryService : IStorageServerDirectoryService
{
    /// <summary>
    /// Web defaults write camelCase names on the way out and match names case-insensitively on the
    /// way in, so TotalCapacityBytes is sent as totalCapacityBytes. The same options are also
    /// handed to the error reader.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// PrepareClient sets BaseAddress and Timeout on this client only once, while its BaseAddress
    /// is still null. HttpClient refuses changes to those properties after its first request.
    /// </summary>
    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpStorageServerDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    /// <summary>
    /// The route takes no query parameters, so every server the API returns arrives in one call.
    /// </summary>
    public async Task<IReadOnlyList<StorageServerRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync("/api/storage-servers", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // A JSON null body is treated as an empty list rather than an error.
        var rows = await response.Content.ReadFromJsonAsync<List<StorageServerResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                   ?? new List<StorageServerResponse>();
        // Each StorageServerResponse becomes a StorageServerRow through the matching ToRow
        // overload; an empty JSON array gives an empty list.
        return rows.Select(ToRow).ToList();
    }

    /// <summary>
    /// Create and update send the same fields, including the AccessKey and SecretKey from the
    /// request. Create sends no Version, since there is no stored row yet.
    /// </summary>
    public async Task<StorageServerRow> CreateAsync(StorageServerEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new CreateStorageServerRequestBody(
            request.Name,
            request.Region,
            request.RegionId,
            request.Endpoint,
            request.AccessKey,
            request.SecretKey,
            request.TotalCapacityBytes,
            request.UseSsl,
            request.WarningThresholdPercentageOverride,
            changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync("/api/storage-servers", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // A JSON null body throws rather than returning a blank row. Otherwise the result is the
        // stored server, with its server-assigned id, its initial Version and a DerivedBucketName
        // that the request did not send.
        var row = await response.Content.ReadFromJsonAsync<StorageServerResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return row is null
            ? throw new InvalidOperationException("Sunucu depolama sunucusu oluşturma yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    /// <summary>
    /// expectedVersion is sent as Version in the body, so the server can reject an edit made
    /// against a stale row; that rejection arrives as a non-success status.
    /// </summary>
    public async Task<StorageServerRow> UpdateAsync(Guid storageServerId, StorageServerEditRequest request, uint expectedVersion, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Uses the same fields as the create body, with Version added before the administrator id.
        // Positional records serialise by property name, so this order does not change the JSON
        // keys.
        var body = new UpdateStorageServerRequestBody(
            request.Name,
            request.Region,
            request.RegionId,
            request.Endpoint,
            request.AccessKey,
            request.SecretKey,
            request.TotalCapacityBytes,
            request.UseSsl,
            request.WarningThresholdPercentageOverride,
            expectedVersion,
            changedByPlatformUserId);
        using var response = await httpClient.PutAsJsonAsync($"/api/storage-servers/{storageServerId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // The returned row holds the Version the server reports after this edit. That is the value
        // to pass as expectedVersion on a following edit of the same server.
        var row = await response.Content.ReadFromJsonAsync<StorageServerResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return row is null
            ? throw new InvalidOperationException("Sunucu depolama sunucusu güncelleme yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    /// <summary>
    /// Status changes carry a reason and a free-text note alongside the flag. No body is read, so
    /// the caller gets no updated row from this call.
    /// </summary>
    public async Task ChangeStatusAsync(Guid storageServerId, bool isActive, string reason, string note, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new ChangeStorageServerStatusRequestBody(isActive, reason, note, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/storage-servers/{storageServerId}/status", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// A null scheduledAtUtc is sent as null, leaving its meaning to the server.
    /// </summary>
    public async Task<StorageServerRow> ScheduleMaintenanceAsync(Guid storageServerId, DateTimeOffset? scheduledAtUtc, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // A DateTimeOffset is serialised with its offset, so a value with a non-zero offset is
        // sent as given and is not converted to UTC here.
        var body = new ScheduleMaintenanceRequestBody(scheduledAtUtc, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/storage-servers/{storageServerId}/maintenance", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // Unlike ChangeStatusAsync, this route answers with the updated row, including
        // ScheduledMaintenanceAtUtc as the server stored it.
        var row = await response.Content.ReadFromJsonAsync<StorageServerResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return row is null
            ? throw new InvalidOperationException("Sunucu bakım planlama yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    /// <summary>
    /// Posts to the same capacity-increases route that ListCapacityHistoryAsync reads with GET. The
    /// value goes out as newTotalCapacityBytes, a long, and nothing is read back.
    /// </summary>
    public async Task IncreaseCapacityAsync(Guid storageServerId, long newTotalCapacityBytes, string note, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new CapacityChangeRequestBody(newTotalCapacityBytes, note, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/storage-servers/{storageServerId}/capacity-increases", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// Each history entry maps through the CapacityChangeResponse overload of ToRow. Its ids become
    /// strings, while ChangedByPlatformUserId stays a Guid.
    /// </summary>
    public async Task<IReadOnlyList<StorageServerCapacityChangeRow>> ListCapacityHistoryAsync(Guid storageServerId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync($"/api/storage-servers/{storageServerId}/capacity-increases", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var rows = await response.Content.ReadFromJsonAsync<List<CapacityChangeResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                   ?? new List<CapacityChangeResponse>();
        return rows.Select(ToRow).ToList();
    }

    /// <summary>
    /// Edits one recorded change, addressed by both the server id and the change id, with the same
    /// body as IncreaseCapacityAsync.
    /// </summary>
    public async Task UpdateCapacityIncreaseAsync(Guid storageServerId, Guid changeId, long newTotalCapacityBytes, string note, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new CapacityChangeRequestBody(newTotalCapacityBytes, note, changedByPlatformUserId);
        using var response = await httpClient.PutAsJsonAsync($"/api/storage-servers/{storageServerId}/capacity-increases/{changeId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// Removes one recorded change, addressed by both the server id and the change id; no response
    /// body is read.
    /// </summary>
    public async Task DeleteCapacityIncreaseAsync(Guid storageServerId, Guid changeId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // DELETE carries no body, so the acting administrator travels in the query string.
        using var response = await httpClient.DeleteAsync($"/api/storage-servers/{storageServerId}/capacity-increases/{changeId}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task<IReadOnlyList<StorageServerAssignedTenantRow>> ListAssignedTenantsAsync(Guid storageServerId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // No private response record sits in between here. Field names from the server therefore
        // bind straight to StorageServerAssignedTenantRow, and any name that does not match leaves
        // that value at its default.
        using var response = await httpClient.GetAsync($"/api/storage-servers/{storageServerId}/assigned-tenants", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // The positional rows are read directly; a JSON null body gives an empty list.
        return await response.Content.ReadFromJsonAsync<List<StorageServerAssignedTenantRow>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
               ?? new List<StorageServerAssignedTenantRow>();
    }

    /// <summary>
    /// Uses the same query-string pattern as the capacity delete:
    /// /api/storage-servers/{id}?changedByPlatformUserId= followed by the hyphenated Guid.
    /// </summary>
    public async Task DeleteAsync(Guid storageServerId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.DeleteAsync($"/api/storage-servers/{storageServerId}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// Tests a saved server with the credentials the registry holds for it.
    /// </summary>
    public async Task<StorageServerConnectionTestResult> TestConnectionAsync(Guid storageServerId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // content: null sends the POST with no body. The route alone identifies the server, so no
        // credentials travel from this client.
        using var response = await httpClient.PostAsync($"/api/storage-servers/{storageServerId}/test-connection", content: null, timeoutCancellation.Token).ConfigureAwait(false);
        return await ReadConnectionTestResultAsync(response, timeoutCancellation.Token).ConfigureAwait(false);
    }

    /// <summary>
    /// Tests credentials typed into the edit dialog before anything is saved.
    /// </summary>
    public async Task<StorageServerConnectionTestResult> TestConnectionAsync(string endpoint, string accessKey, string secretKey, bool useSsl, string bucketName, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // The typed endpoint, keys, SSL flag and bucket name travel in the JSON body, because
        // there is no saved server id to put in the route.
        var body = new TestConnectionRequestBody(endpoint, accessKey, secretKey, useSsl, bucketName);
        using var response = await httpClient.PostAsJsonAsync("/api/storage-servers/test-connection", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // Both overloads run under the configured per-call timeout. A storage endpoint that
        // outlasts TimeoutSeconds therefore ends in OperationCanceledException, not in a result
        // with Success false.
        return await ReadConnectionTestResultAsync(response, timeoutCancellation.Token).ConfigureAwait(false);
    }

    /// <summary>
    /// A failed connection is a successful request whose result has Success false; only a
    /// non-success status throws.
    /// </summary>
    private static async Task<StorageServerConnectionTestResult> ReadConnectionTestResultAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, cancellationToken).ConfigureAwait(false));

        // The shared result type is read directly with no mapping; a JSON null body throws.
        var result = await response.Content.ReadFromJsonAsync<StorageServerConnectionTestResult>(JsonOptions, cancellationToken).ConfigureAwait(false);
        return result ?? throw new InvalidOperationException("Sunucu bağlantı testi yanıtında beklenen gövdeyi döndürmedi.");
    }

    /// <summary>
    /// Returns a source the caller must dispose; a TimeoutSeconds of zero or below falls back to 30
    /// seconds.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        // The base address check runs before any change to the client or creation of a source, so
        // a missing address throws with nothing to dispose.
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");

        // The shared HttpClient is configured only on first use. Its own timeout is made infinite
        // so that the per-call linked token is the only deadline that applies.
        if (httpClient.BaseAddress is null)
        {
            // This is skipped when the client already has a base address, and in that case the
            // client's existing Timeout also stays in force next to the per-call token.
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // Linked to the caller's token, so either one cancelling stops the request. For example,
        // TimeoutSeconds 45 gives 45 seconds and 0 or -1 gives 30. No call here takes a longer
        // limit, so connection tests share the same deadline.
        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    /// <summary>
    /// The text PlatformApiErrorReader returns becomes the InvalidOperationException message in
    /// every caller above.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Identifiers become strings for the UI; a missing region id stays null.
    /// </summary>
    private static StorageServerRow ToRow(StorageServerResponse s) => new()
    {
        StorageServerId = s.Id.ToString(),
        Name = s.Name,
        Endpoint = s.Endpoint,
        Region = s.Region,
        RegionId = s.RegionId?.ToString(),
        RegionName = s.RegionName,
        DerivedBucketName = s.DerivedBucketName,
        AccessKey = s.AccessKey,
        SecretKey = s.SecretKey,
        UseSsl = s.UseSsl,
        TotalCapacityBytes = s.TotalCapacityBytes,
        UsedCapacityBytes = s.UsedCapacityBytes,
        AllocatedCapacityBytes = s.AllocatedCapacityBytes,
        WarningThresholdPercentageOverride = s.WarningThresholdPercentageOverride,
        IsActive = s.IsActive,
        AssignedTenantCount = s.AssignedTenantCount,
        CreatedAtUtc = s.CreatedAtUtc,
        Version = s.Version,
        ScheduledMaintenanceAtUtc = s.ScheduledMaintenanceAtUtc
    };

    /// <summary>
    /// Both ids become strings while ChangedByPlatformUserId is copied as a Guid. Note may be null,
    /// and IsLatest is copied as sent.
    /// </summary>
    private static StorageServerCapacityChangeRow ToRow(CapacityChangeResponse c) => new()
    {
        ChangeId = c.Id.ToString(),
        StorageServerId = c.StorageServerId.ToString(),
        PreviousCapacityBytes = c.PreviousCapacityBytes,
        NewCapacityBytes = c.NewCapacityBytes,
        Note = c.Note,
        ChangedByPlatformUserId = c.ChangedByPlatformUserId,
        ChangedAtUtc = c.ChangedAtUtc,
        IsLatest = c.IsLatest
    };

    /// <summary>
    /// Bound through its constructor with case-insensitive names. AccessKey and SecretKey come back
    /// in the response and are copied into the row unchanged. A nullable field the JSON leaves out,
    /// such as RegionId or ScheduledMaintenanceAtUtc, ends up null.
    /// </summary>
    private sealed record StorageServerResponse(
        Guid Id,
        string Name,
        string Endpoint,
        string? Region,
        Guid? RegionId,
        string? RegionName,
        string DerivedBucketName,
        string AccessKey,
        string SecretKey,
        bool UseSsl,
        long TotalCapacityBytes,
        long UsedCapacityBytes,
        long AllocatedCapacityBytes,
        double? WarningThresholdPercentageOverride,
        bool IsActive,
        int AssignedTenantCount,
        DateTimeOffset CreatedAtUtc,
        uint Version,
        DateTimeOffset? ScheduledMaintenanceAtUtc);

    /// <summary>
    /// Holds both the previous and the new capacity in bytes as long values, so totals up to about
    /// 9.2 exabytes fit.
    /// </summary>
    private sealed record CapacityChangeResponse(
        Guid Id,
        Guid StorageServerId,
        long PreviousCapacityBytes,
        long NewCapacityBytes,
        string? Note,
        Guid ChangedByPlatformUserId,
        DateTimeOffset ChangedAtUtc,
        bool IsLatest);

    /// <summary>
    /// Request bodies go out in camelCase. A null Region, RegionId or
    /// WarningThresholdPercentageOverride is written as JSON null, not left out.
    /// </summary>
    private sealed record CreateStorageServerRequestBody(
        string Name,
        string? Region,
        Guid? RegionId,
        string Endpoint,
        string AccessKey,
        string SecretKey,
        long TotalCapacityBytes,
        bool UseSsl,
        double? WarningThresholdPercentageOverride,
        Guid ChangedByPlatformUserId);

    /// <summary>
    /// Version is a uint, the same type as StorageServerResponse.Version, so the value from a row
    /// can be sent back without conversion.
    /// </summary>
    private sealed record UpdateStorageServerRequestBody(
        string Name,
        string? Region,
        Guid? RegionId,
        string Endpoint,
        string AccessKey,
        string SecretKey,
        long TotalCapacityBytes,
        bool UseSsl,
        double? WarningThresholdPercentageOverride,
        uint Version,
        Guid ChangedByPlatformUserId);

    private sealed record ChangeStorageServerStatusRequestBody(bool IsActive, string Reason, string Note, Guid ChangedByPlatformUserId);

    private sealed record ScheduleMaintenanceRequestBody(DateTimeOffset? ScheduledAtUtc, Guid ChangedByPlatformUserId);

    /// <summary>
    /// Shared by the create and the update of capacity changes; when a change id is needed, it
    /// travels in the route.
    /// </summary>
    private sealed record CapacityChangeRequestBody(long NewTotalCapacityBytes, string Note, Guid ChangedByPlatformUserId);

    /// <summary>
    /// Carries an explicit BucketName, unlike the create and update bodies, which send no bucket
    /// name at all.
    /// </summary>
    private sealed record TestConnectionRequestBody(string Endpoint, string AccessKey, string SecretKey, bool UseSsl, string BucketName);
}
