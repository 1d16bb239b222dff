/*
 * Fetches recent notification history from the platform HTTP API and maps each returned record to
 * the UI's NotificationHistoryEntry. GetRecentAsync reads the options on every call, configures
 * the shared HttpClient on first use, and applies its own per-request timeout through a linked
 * cancellation token. A non-success response becomes an InvalidOperationException carrying the
 * message read by PlatformApiErrorReader.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpNotificationHistoryService : INotificationHistoryService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpNotificationHistoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<NotificationHistoryEntry>> GetRecentAsync(int count, CancellationToken cancellationToken = default)
    {
        var options = optionsAccessor.Value;

        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // HttpClient rejects changes to these properties after its first request, so they are set
        // only while BaseAddress is still unset; the infinite Timeout leaves the linked token
        // below as the only time limit.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        }

        using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A TimeoutSeconds of zero or less falls back to 30 seconds, so 0 gives 30s and 15 gives
        // 15s.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));

        // A count of zero or less is replaced, so -3 sends count=10.
        var safeCount = count > 0 ? count : 10;
        using var response = await httpClient
            .GetAsync($"/api/notification-history?count={safeCount}", timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // A JSON null body yields an empty list instead of null.
        var entries = await response.Content.ReadFromJsonAsync<List<NotificationHistoryEntryResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
            ?? [];

        // WasSuccessful is true only when Status equals "Sent" ignoring case, so any other status
        // counts as a failure; FailureReason and the ids are not carried over.
        return entries.Select(e => new NotificationHistoryEntry
        {
            EventText = e.EventKey,
            ChannelText = e.Channel,
            SentAtUtc = e.SentAtUtc,
            WasSuccessful = string.Equals(e.Status, "Sent", StringComparison.OrdinalIgnoreCase),
        }).ToList();
    }

    /// <summary>
    /// Binding uses the web defaults in JsonOptions, so property names match the camel-case JSON
    /// without regard to case.
    /// </summary>
    private sealed record NotificationHistoryEntryResponse(
        Guid Id,
        Guid? TenantId,
        string Channel,
        Guid? RecipientPlatformUserId,
        string EventKey,
        string Status,
        string FailureReason,
        DateTimeOffset SentAtUtc);
}
