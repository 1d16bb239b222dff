/*
 * Calls a platform API over HTTP to list storage migration jobs, schedule one for a tenant
 * subscription, cancel it, send its notification and read its notification history. Each public
 * method first calls PrepareClient, which sets the base address on first use and returns a linked
 * token source that expires after the configured timeout. That token covers both the request and
 * the body read, and the source is disposed when the method returns. Any non-success status
 * becomes an InvalidOperationException carrying the message PlatformApiErrorReader extracts.
 * Responses are read into private records and mapped to UI row models.
 */
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpStorageMigrationService : IStorageMigrationService
{
    /// <summary>
    /// Web defaults mean camelCase property names and case-insensitive matching. The same instance
    /// is used for every request body, response body and error body.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions =
        new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpStorageMigrationService(
        HttpClient httpClient,
        IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<StorageMigrationJobRow>> ListAsync(
        CancellationToken cancellationToken = default)
    {
        // Disposing the linked source at method exit releases its timer and its link to the
        // caller's token.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync(
            "/api/storage-migrations",
            timeoutCancellation.Token)
            .ConfigureAwait(false);

        // The error body is read with the same token, so a slow error response still hits the
        // deadline.
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // A JSON body of null yields an empty list instead of a null result.
        var jobs = await response.Content
            .ReadFromJsonAsync<List<StorageMigrationJobResponse>>(
                JsonOptions,
                timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? [];

        return jobs.Select(ToRow).ToList();
    }

    /// <summary>
    /// Only the status code matters here. A successful response body is ignored and nothing is
    /// returned.
    /// </summary>
    public async Task ScheduleAsync(
        Guid tenantId,
        Guid subscriptionId,
        Guid destinationStorageServerId,
        DateTimeOffset scheduledStartAtUtc,
        Guid createdByPlatformUserId,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // The request body is serialized with camelCase names, so for example
        // DestinationStorageServerId is sent as destinationStorageServerId.
        using var response = await httpClient.PostAsJsonAsync(
            $"/api/tenants/{tenantId}/subscriptions/{subscriptionId}/migrate-storage",
            new ScheduleStorageMigrationRequestBody(
                destinationStorageServerId,
                scheduledStartAtUtc,
                createdByPlatformUserId),
            JsonOptions,
            timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task CancelAsync(
        Guid migrationJobId,
        Guid cancelledByPlatformUserId,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
            $"/api/storage-migrations/{migrationJobId}/cancel",
            new CancelStorageMigrationRequestBody(cancelledByPlatformUserId),
            JsonOptions,
            timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task SendNotificationAsync(
        Guid migrationJobId,
        Guid sentByPlatformUserId,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
            $"/api/storage-migrations/{migrationJobId}/send-notification",
            new SendStorageMigrationNotificationRequestBody(sentByPlatformUserId),
            JsonOptions,
            timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task<IReadOnlyList<NotificationHistoryRow>> GetNotificationHistoryAsync(
        Guid migrationJobId,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync(
            $"/api/storage-migrations/{migrationJobId}/notification-history",
            timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var entries = await response.Content
            .ReadFromJsonAsync<List<NotificationHistoryEntryResponse>>(
                JsonOptions,
                timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? [];

        // Copies each entry field by field. TenantId is read from the response but never passed on
        // to the row.
        return entries.Select(e => new NotificationHistoryRow
        {
            TenantTitle = e.TenantTitle,
            NoticeType = e.NoticeType,
            Status = e.Status,
            FailureReason = e.FailureReason,
            SentAtUtc = e.SentAtUtc
        }).ToList();
    }

    /// <summary>
    /// Must run before every request. It fixes the client's base address and returns a token source
    /// that the caller owns and must dispose.
    /// </summary>
    private CancellationTokenSource PrepareClient(
        CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        // The check is repeated on every call, so a missing setting fails before any network
        // traffic happens.
        if (options.BaseAddress is null)
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");

        // The base address and timeout are set only while the client has no base address, so they
        // are configured once. Setting HttpClient.Timeout to infinite leaves the linked token as
        // the only deadline.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // Because the source is linked, cancelling the caller's token also cancels the request,
        // not only the timeout.
        var timeoutCancellation = CancellationTokenSource
            .CreateLinkedTokenSource(cancellationToken);
        // A TimeoutSeconds of zero or less falls back to 30 seconds. For example, 0 gives 30 s and
        // 15 gives 15 s.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(
            options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    /// <summary>
    /// Delegates the decoding of the error body to a shared reader so every endpoint reports
    /// failures the same way.
    /// </summary>
    private static Task<string> ReadErrorAsync(
        HttpResponseMessage response,
        CancellationToken cancellationToken)
        => PlatformApiErrorReader.ReadErrorMessageAsync(
            response,
            JsonOptions,
            cancellationToken);

    /// <summary>
    /// Guids become strings in the default hyphenated form. TenantId, the source and destination
    /// server ids and CreatedByPlatformUserId are dropped, and the nullable counts and timestamps
    /// pass through unchanged.
    /// </summary>
    private static StorageMigrationJobRow ToRow(
        StorageMigrationJobResponse j) => new()
        {
            JobId = j.Id.ToString(),
            TenantTitle = j.TenantTitle,
            ProductName = j.ProductName,
            SubscriptionId = j.SubscriptionId.ToString(),
            SourceStorageServerName = j.SourceStorageServerName,
            DestinationStorageServerName = j.DestinationStorageServerName,
            ScheduledStartAtUtc = j.ScheduledStartAtUtc,
            Status = j.Status,
            TotalObjectCount = j.TotalObjectCount,
            CopiedObjectCount = j.CopiedObjectCount,
            OldDataDeletedObjectCount = j.OldDataDeletedObjectCount,
            ErrorMessage = j.ErrorMessage,
            CreatedAtUtc = j.CreatedAtUtc,
            StartedAtUtc = j.StartedAtUtc,
            FinishedAtUtc = j.FinishedAtUtc,
            NotificationSentAtUtc = j.NotificationSentAtUtc
        };

    /// <summary>
    /// Property names must match the server's JSON fields, case-insensitively. The nullable
    /// TotalObjectCount and OldDataDeletedObjectCount can arrive empty, while CopiedObjectCount is
    /// always present.
    /// </summary>
    private sealed record StorageMigrationJobResponse(
        Guid Id,
        Guid TenantId,
        string TenantTitle,
        Guid SubscriptionId,
        string ProductName,
        Guid SourceStorageServerId,
        string SourceStorageServerName,
        Guid DestinationStorageServerId,
        string DestinationStorageServerName,
        DateTimeOffset ScheduledStartAtUtc,
        string Status,
        int? TotalObjectCount,
        int CopiedObjectCount,
        int? OldDataDeletedObjectCount,
        string? ErrorMessage,
        Guid CreatedByPlatformUserId,
        DateTimeOffset CreatedAtUtc,
        DateTimeOffset? StartedAtUtc,
        DateTimeOffset? FinishedAtUtc,
        DateTimeOffset? NotificationSentAtUtc);

    /// <summary>
    /// The tenant and subscription ids travel in the route, so the body carries only the
    /// destination, the start time and the acting user.
    /// </summary>
    private sealed record ScheduleStorageMigrationRequestBody(
        Guid DestinationStorageServerId,
        DateTimeOffset ScheduledStartAtUtc,
        Guid CreatedByPlatformUserId);

    /// <summary>
    /// The job id is in the route, so the body carries only the cancelling user.
    /// </summary>
    private sealed record CancelStorageMigrationRequestBody(
        Guid CancelledByPlatformUserId);

    /// <summary>
    /// Like the cancel body, this carries only the acting user, because the job id is in the URL.
    /// </summary>
    private sealed record SendStorageMigrationNotificationRequestBody(
        Guid SentByPlatformUserId);

    /// <summary>
    /// TenantId is nullable here, unlike in the job record, so an entry may have no tenant id.
    /// </summary>
    private sealed record NotificationHistoryEntryResponse(
        Guid? TenantId,
        string TenantTitle,
        string NoticeType,
        string Status,
        string? FailureReason,
        DateTimeOffset SentAtUtc);
}
