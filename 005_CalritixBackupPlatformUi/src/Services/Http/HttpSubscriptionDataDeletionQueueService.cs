/*
 * Lists the subscriptions waiting for data deletion and approves deletion for one of them, over
 * HTTP calls to the platform API. Each public method first calls a prepare helper that checks the
 * configured base address, sets it on the shared HttpClient on the first call, and returns a
 * linked cancellation source with a deadline. A non-success status becomes an
 * InvalidOperationException carrying text from PlatformApiErrorReader. JSON bodies are read into
 * private records, and list items are mapped to UI rows with identifiers as strings.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpSubscriptionDataDeletionQueueService : ISubscriptionDataDeletionQueueService
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching, and this one
    /// instance is shared by every request, response and error read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpSubscriptionDataDeletionQueueService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        this.optionsAccessor = options;
    }

    public async Task<IReadOnlyList<SubscriptionPendingDeletionRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        // The returned source is disposed when the method ends, so its timer cannot fire after the
        // call.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync("/api/subscriptions/pending-deletion", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var body = await response.Content
            .ReadFromJsonAsync<List<SubscriptionPendingDeletionResponse>>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);

        // A JSON null body yields an empty list instead of a null reference.
        return (body ?? [])
            .Select(ToRow)
            .ToList();
    }

    public async Task<int> ApproveAsync(Guid subscriptionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        // Approval uses a fixed 11-minute deadline in place of the configured timeout.
        using var timeoutCancellation = PrepareClientForDeletion(cancellationToken);
        using var response = await httpClient
            .PostAsJsonAsync(
                $"/api/subscriptions/{subscriptionId}/approve-deletion",
                new ApproveDeletionRequestBody(changedByPlatformUserId),
                JsonOptions,
                timeoutCancellation.Token)
            .ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var body = await response.Content
            .ReadFromJsonAsync<ApproveDeletionResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);
        // A JSON null body is reported as zero deleted objects.
        return body?.DeletedObjectCount ?? 0;
    }

    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // Base address and timeout are set only while the client has no base address, so later
        // calls leave them as they are.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            // With no client-level timeout, the linked token's deadline alone limits how long a
            // request may run.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // A TimeoutSeconds of 0 or -5 falls back to 30 seconds, while 45 is used as given.
        var timeoutSeconds = options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30;
        // The linked token is cancelled either by the caller's token or when the deadline passes,
        // whichever comes first.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
        return cts;
    }

    /// <summary>
    /// Performs the same address checks as PrepareClient but ignores TimeoutSeconds.
    /// </summary>
    private CancellationTokenSource PrepareClientForDeletion(CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(TimeSpan.FromMinutes(11));
        return cts;
    }

    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Guids become strings, and a null storage server id stays null rather than becoming an empty
    /// string.
    /// </summary>
    private static SubscriptionPendingDeletionRow ToRow(SubscriptionPendingDeletionResponse s) => new()
    {
        SubscriptionId = s.SubscriptionId.ToString(),
        TenantId = s.TenantId.ToString(),
        TenantTitle = s.TenantTitle,
        ProductId = s.ProductId.ToString(),
        ProductName = s.ProductName,
        EndDate = s.EndDate,
        DeletionDeadlineUtc = s.DeletionDeadlineUtc,
        AssignedStorageServerId = s.AssignedStorageServerId?.ToString(),
        AssignedStorageServerName = s.AssignedStorageServerName,
    };

    private sealed record SubscriptionPendingDeletionResponse(
        Guid SubscriptionId,
        Guid TenantId,
        string TenantTitle,
        Guid ProductId,
        string ProductName,
        DateTimeOffset? EndDate,
        DateTimeOffset DeletionDeadlineUtc,
        Guid? AssignedStorageServerId,
        string AssignedStorageServerName);

    private sealed record ApproveDeletionRequestBody(Guid ChangedByPlatformUserId);

    /// <summary>
    /// Only DeletedObjectCount is read by ApproveAsync.
    /// </summary>
    private sealed record ApproveDeletionResponse(Guid SubscriptionId, int DeletedObjectCount, DateTimeOffset DataDeletedAtUtc);
}
