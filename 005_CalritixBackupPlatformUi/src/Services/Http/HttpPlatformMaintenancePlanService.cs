/*
 * Wraps the platform API's maintenance-plan endpoints for the UI, so callers can list, create,
 * update and cancel plans, send notifications and read notification history. Every public method
 * first calls PrepareClient, which checks that a base address is configured, sets up the shared
 * HttpClient on first use, and returns a linked cancellation source that carries the per-call
 * timeout. Any non-success status becomes an InvalidOperationException whose message comes from
 * the platform error reader. Responses are read into private records and mapped to UI row models.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>Platform API üzerinden Yönetici Destek Platformu bakım planı servisi.</summary>
public sealed class HttpPlatformMaintenancePlanService : IPlatformMaintenancePlanService
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading, and the same
    /// instance serves request bodies, responses and error parsing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient httpClient;
    /// <summary>
    /// Options are read through Value on each call rather than copied in the constructor.
    /// </summary>
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpPlatformMaintenancePlanService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    /// <summary>
    /// A JSON body of null yields an empty list instead of null, so callers can always enumerate
    /// the result.
    /// </summary>
    public async Task<IReadOnlyList<PlatformMaintenancePlanRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync("/api/maintenance-plans", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var plans = await response.Content
            .ReadFromJsonAsync<List<PlatformMaintenancePlanResponse>>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false) ?? [];
        return plans.Select(ToRow).ToList();
    }

    /// <summary>
    /// The response body is not read, so callers must call ListAsync again to see the created plan.
    /// </summary>
    public async Task CreateAsync(string title, string description, DateTimeOffset scheduledAtUtc, Guid createdByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
                "/api/maintenance-plans",
                new CreatePlatformMaintenancePlanRequestBody(title, description, scheduledAtUtc, createdByPlatformUserId),
                JsonOptions,
                timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// The plan id goes into the route, and the body carries the new values plus the acting user.
    /// </summary>
    public async Task UpdateAsync(Guid planId, string title, string description, DateTimeOffset scheduledAtUtc, Guid updatedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PutAsJsonAsync(
                $"/api/maintenance-plans/{planId}",
                new UpdatePlatformMaintenancePlanRequestBody(title, description, scheduledAtUtc, updatedByPlatformUserId),
                JsonOptions,
                timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Only the acting user is sent; the server decides what cancelling changes.
    /// </summary>
    public async Task CancelAsync(Guid planId, Guid cancelledByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
                $"/api/maintenance-plans/{planId}/cancel",
                new CancelPlatformMaintenancePlanRequestBody(cancelledByPlatformUserId),
                JsonOptions,
                timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Follows the same pattern as CancelAsync, on the send-notification sub-route.
    /// </summary>
    public async Task SendNotificationAsync(Guid planId, Guid sentByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
                $"/api/maintenance-plans/{planId}/send-notification",
                new SendPlatformMaintenancePlanNotificationRequestBody(sentByPlatformUserId),
                JsonOptions,
                timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// TenantId from each entry is dropped when mapping to NotificationHistoryRow.
    /// </summary>
    public async Task<IReadOnlyList<NotificationHistoryRow>> GetNotificationHistoryAsync(Guid planId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync($"/api/maintenance-plans/{planId}/notification-history", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var entries = await response.Content
            .ReadFromJsonAsync<List<NotificationHistoryEntryResponse>>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false) ?? [];
        return entries.Select(e => new NotificationHistoryRow
        {
            TenantTitle = e.TenantTitle,
            NoticeType = e.NoticeType,
            Status = e.Status,
            FailureReason = e.FailureReason,
            SentAtUtc = e.SentAtUtc,
        }).ToList();
    }

    /// <summary>
    /// Must run before every request, because it supplies both the base address and the timeout
    /// token; the caller owns the returned source and disposes it with using.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // HttpClient refuses changes to BaseAddress or Timeout after its first request, so both
        // are set only while no base address exists. If the injected client already has one, the
        // configured address and the client's own timeout are left as they are.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            // An infinite client timeout leaves the linked token below as the only time limit.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // Linking means either the caller's token or the timer cancels the request, including the
        // error-body read.
        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A configured value of 0 or below falls back to 30 seconds, while 45 gives a 45-second
        // limit.
        var timeoutSeconds = options.TimeoutSeconds > 0
            ? options.TimeoutSeconds
            : 30;
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
        return timeoutCancellation;
    }

    /// <summary>
    /// Error-message extraction is delegated so that every endpoint reports failures the same way.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        => PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// The Guid id becomes a string for the UI row, and CreatedByPlatformUserId is not carried
    /// over.
    /// </summary>
    private static PlatformMaintenancePlanRow ToRow(PlatformMaintenancePlanResponse p) => new()
    {
        PlanId = p.Id.ToString(),
        Title = p.Title,
        Description = p.Description,
        ScheduledAtUtc = p.ScheduledAtUtc,
        IsCancelled = p.IsCancelled,
        CancelledAtUtc = p.CancelledAtUtc,
        NotificationSentAtUtc = p.NotificationSentAtUtc,
        CreatedAtUtc = p.CreatedAtUtc,
    };

    /// <summary>
    /// Property names must match the API's JSON fields under the Web naming policy, or the fields
    /// deserialize as defaults.
    /// </summary>
    private sealed record PlatformMaintenancePlanResponse(
        Guid Id, string Title, string Description, DateTimeOffset ScheduledAtUtc, bool IsCancelled,
        DateTimeOffset? CancelledAtUtc, DateTimeOffset? NotificationSentAtUtc, Guid CreatedByPlatformUserId, DateTimeOffset CreatedAtUtc);

    /// <summary>
    /// Each body record is serialized to camelCase JSON and posted or put as it stands.
    /// </summary>
    private sealed record CreatePlatformMaintenancePlanRequestBody(string Title, string Description, DateTimeOffset ScheduledAtUtc, Guid CreatedByPlatformUserId);
    private sealed record UpdatePlatformMaintenancePlanRequestBody(string Title, string Description, DateTimeOffset ScheduledAtUtc, Guid UpdatedByPlatformUserId);
    private sealed record CancelPlatformMaintenancePlanRequestBody(Guid CancelledByPlatformUserId);
    private sealed record SendPlatformMaintenancePlanNotificationRequestBody(Guid SentByPlatformUserId);

    private sealed record NotificationHistoryEntryResponse(
        Guid? TenantId, string TenantTitle, string NoticeType, string Status, string FailureReason, DateTimeOffset SentAtUtc);
}
