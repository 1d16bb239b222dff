/*
 * Each public method first calls PrepareClient, which configures the shared HttpClient on its
 * first use and returns a linked token that carries the call's deadline. The method then sends a
 * request built from one of the private body records, serialized with the Web JSON options. Any
 * non-success status is turned into an InvalidOperationException whose message comes from
 * PlatformApiErrorReader. The list call maps every summary through ToRow. The create call and the
 * activation-key call read a response body. The update, delete and action calls treat a 2xx status
 * alone as success.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// Tenant application subscriptions on the central API. Create, update and delete go through the
/// tenant's route; the lifecycle actions and activation keys go through the subscription's own
/// route. Every call throws InvalidOperationException on a missing base address or a non-success
/// response.
/// </summary>
public sealed class HttpSubscriptionDirectoryService : ISubscriptionDirectoryService
{
    /// <summary>
    /// The billing cycle a summary without one is shown as; the same default as
    /// SubscriptionEditRequest.
    /// </summary>
    private const string DefaultBillingCycle = "OneTime";

    /// <summary>
    /// Web defaults write camelCase property names and match names case-insensitively when reading;
    /// the same instance is used for request bodies, responses and error bodies.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Mutated on first use by PrepareClient; a client that already has a BaseAddress keeps both
    /// its own base address and its own timeout.
    /// </summary>
    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpSubscriptionDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<SubscriptionRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        // The using disposes the linked source, and its deadline timer, when the method returns,
        // whether it succeeds or throws.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // The path starts with a slash, so it resolves against the root of BaseAddress and any
        // path segment in the configured address is dropped. The same token also bounds the error
        // read, so a slow error body still hits the deadline.
        using var response = await httpClient.GetAsync("/api/subscriptions", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // A JSON null body is treated as an empty list rather than an error.
        var rows = await response.Content.ReadFromJsonAsync<List<SubscriptionResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                   ?? new List<SubscriptionResponse>();
        // Rows keep the order the server returned them in.
        return rows.Select(ToRow).ToList();
    }

    /// <summary>
    /// Returns the server's notification warning, empty when the summary e-mail went out (or the
    /// body carries none). Creation itself succeeded whenever this returns.
    /// </summary>
    public async Task<string> CreateAsync(Guid tenantId, Guid productId, SubscriptionEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        // The deadline covers the request, the error read and the reading of the response body.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // ProductId comes from the method argument and not from the edit request, and the acting
        // administrator's id rides in the body.
        var body = new CreateSubscriptionRequestBody(
            productId,
            request.ProductVersionId,
            request.StorageQuotaBytes,
            request.StartDate,
            request.EndDate,
            request.PriceAmount,
            request.PriceCurrency,
            request.BillingCycle,
            request.UserLimit,
            request.AssignedStorageServerId,
            changedByPlatformUserId);
        // The tenant id is carried in the route only; the body has no tenant field.
        using var response = await httpClient.PostAsJsonAsync($"/api/tenants/{tenantId}/subscriptions", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // A JSON null body gives a null record here, which the next line turns into an empty
        // warning.
        var created = await response.Content.ReadFromJsonAsync<CreateSubscriptionResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return created?.NotificationWarning ?? string.Empty;
    }

    /// <summary>
    /// Nothing is read back; a 2xx status alone is taken as success.
    /// </summary>
    public async Task UpdateAsync(Guid tenantId, Guid subscriptionId, SubscriptionEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new UpdateSubscriptionRequestBody(
            request.ProductVersionId,
            request.StorageQuotaBytes,
            request.StartDate,
            request.EndDate,
            request.PriceAmount,
            request.PriceCurrency,
            request.BillingCycle,
            request.UserLimit,
            request.AssignedStorageServerId,
            changedByPlatformUserId);
        // This is the same tenant-scoped route as DeleteAsync, sent as a PUT with the update body.
        using var response = await httpClient.PutAsJsonAsync($"/api/tenants/{tenantId}/subscriptions/{subscriptionId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// Guids interpolate in their default hyphenated hex form, so the route and the query value
    /// need no URL escaping.
    /// </summary>
    public async Task DeleteAsync(Guid tenantId, Guid subscriptionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // DELETE carries no body, so the acting administrator travels in the query string.
        using var response = await httpClient.DeleteAsync($"/api/tenants/{tenantId}/subscriptions/{subscriptionId}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// Resume and cancel send only the acting user's id; the action word becomes the last path
    /// segment, for example /api/subscriptions/{id}/resume.
    /// </summary>
    public Task ResumeAsync(Guid subscriptionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        PostActionAsync(subscriptionId, "resume", new ChangedByRequestBody(changedByPlatformUserId), cancellationToken);

    /// <summary>
    /// The reason is sent exactly as given; this class does not check it for empty text.
    /// </summary>
    public Task PauseAsync(Guid subscriptionId, string reason, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        PostActionAsync(subscriptionId, "pause", new PauseSubscriptionRequestBody(reason, changedByPlatformUserId), cancellationToken);

    public Task CancelAsync(Guid subscriptionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        PostActionAsync(subscriptionId, "cancel", new ChangedByRequestBody(changedByPlatformUserId), cancellationToken);

    /// <summary>
    /// System.Text.Json writes newEndDate as an ISO 8601 string that keeps its offset.
    /// </summary>
    public Task RenewAsync(Guid subscriptionId, DateTimeOffset newEndDate, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        PostActionAsync(subscriptionId, "renew", new RenewSubscriptionRequestBody(newEndDate, changedByPlatformUserId), cancellationToken);

    /// <summary>
    /// The e-mail address is forwarded without any check in this class.
    /// </summary>
    public Task InviteUserAsync(Guid subscriptionId, string email, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        PostActionAsync(subscriptionId, "invite-user", new InviteUserRequestBody(email, changedByPlatformUserId), cancellationToken);

    /// <summary>
    /// The result is read directly into the positional record, so its names must match the
    /// server's camelCase JSON.
    /// </summary>
    public async Task<SendSubscriptionActivationKeyResult> SendActivationKeyAsync(Guid subscriptionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        // This call does not use PostActionAsync because it must read a response body.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new ChangedByRequestBody(changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/subscriptions/{subscriptionId}/activation-key", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var result = await response.Content.ReadFromJsonAsync<SendSubscriptionActivationKeyResult>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // Unlike CreateAsync, which accepts a missing body, a null result here is an error,
        // because the caller needs the generated keys.
        return result ?? throw new InvalidOperationException("Sunucu Aktivasyon Anahtarı üretiminde beklenen gövdeyi döndürmedi.");
    }

    /// <summary>
    /// The action contains a slash, so the request goes to
    /// /api/subscriptions/{id}/activation-key/email. Both keys are supplied by the caller and sent
    /// back in the body.
    /// </summary>
    public Task SendActivationKeyEmailAsync(Guid subscriptionId, Guid changedByPlatformUserId, string tenantActivationKey, string subscriptionActivationKey, CancellationToken cancellationToken = default) =>
        PostActionAsync(
            subscriptionId,
            "activation-key/email",
            new SendActivationKeyEmailRequestBody(tenantActivationKey, subscriptionActivationKey, changedByPlatformUserId),
            cancellationToken);

    /// <summary>
    /// Posts body to /api/subscriptions/{id}/{action}; success means only a 2xx status, no response
    /// body is read.
    /// </summary>
    private async Task PostActionAsync<TBody>(Guid subscriptionId, string action, TBody body, CancellationToken cancellationToken)
    {
        // Each action gets its own deadline, which is counted from this call.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // TBody is serialized by its compile-time type, which is always one of the private body
        // records passed by the public actions.
        using var response = await httpClient.PostAsJsonAsync($"/api/subscriptions/{subscriptionId}/{action}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// Returns a source the caller must dispose; a TimeoutSeconds of zero or below falls back to 30
    /// seconds.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        // The options are read on every call, so a missing BaseAddress throws even when the client
        // was configured by an earlier call.
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");

        // The shared HttpClient is configured only on first use. Its own timeout is made infinite
        // so that the per-call linked token is the only deadline that applies.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // Linking means that either the caller's token or the deadline cancels the request. A
        // cancellation surfaces from the awaited HTTP call as an OperationCanceledException rather
        // than an InvalidOperationException.
        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Worked example: with TimeoutSeconds 15 the request is cancelled after 15 seconds, and
        // with 0 or -5 it is cancelled after 30 seconds.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    /// <summary>
    /// The returned text becomes the exception message in every caller; it is read with the same
    /// JSON options as the successful responses.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Identifiers become strings for the UI; missing ids stay null. A summary without a billing
    /// cycle gets <see cref="DefaultBillingCycle"/>, since the row requires one.
    /// </summary>
    private static SubscriptionRow ToRow(SubscriptionResponse s) => new()
    {
        SubscriptionId = s.SubscriptionId.ToString(),
        TenantId = s.TenantId.ToString(),
        TenantTitle = s.TenantTitle,
        ProductId = s.ProductId.ToString(),
        ProductName = s.ProductName,
        ProductVersionId = s.ProductVersionId?.ToString(),
        Status = s.Status,
        StorageQuotaBytes = s.StorageQuotaBytes,
        StartDate = s.StartDate,
        EndDate = s.EndDate,
        RenewalDate = s.RenewalDate,
        AssignedStorageServerId = s.AssignedStorageServerId?.ToString(),
        AssignedStorageServerName = s.AssignedStorageServerName,
        PriceAmount = s.PriceAmount,
        PriceCurrency = s.PriceCurrency,
        BillingCycle = s.BillingCycle ?? DefaultBillingCycle,
        UserLimit = s.UserLimit
    };

    /// <summary>
    /// The platform's subscription summary (TenantApplicationSubscriptionSummaryDto).
    /// </summary>
    private sealed record SubscriptionResponse(
        Guid SubscriptionId,
        Guid TenantId,
        Guid ProductId,
        string ProductName,
        Guid? ProductVersionId,
        string Status,
        long StorageQuotaBytes,
        DateTimeOffset? StartDate,
        DateTimeOffset? EndDate,
        DateTimeOffset? RenewalDate,
        Guid? AssignedStorageServerId,
        string? AssignedStorageServerName,
        decimal? PriceAmount,
        string? PriceCurrency,
        string? BillingCycle,
        int? UserLimit,
        string TenantTitle = "-");

    private sealed record CreateSubscriptionResponse(Guid SubscriptionId, string? NotificationWarning);

    /// <summary>
    /// Parameter names become the JSON keys in camelCase, for example ChangedByPlatformUserId is
    /// sent as changedByPlatformUserId, so renaming a parameter changes the wire format.
    /// </summary>
    private sealed record CreateSubscriptionRequestBody(
        Guid ProductId,
        Guid? ProductVersionId,
        long StorageQuotaBytes,
        DateTimeOffset? StartDate,
        DateTimeOffset? EndDate,
        decimal? PriceAmount,
        string? PriceCurrency,
        string BillingCycle,
        int? UserLimit,
        Guid? AssignedStorageServerId,
        Guid ChangedByPlatformUserId);

    /// <summary>
    /// Same fields as the create body without ProductId; a subscription keeps its product.
    /// </summary>
    private sealed record UpdateSubscriptionRequestBody(
        Guid? ProductVersionId,
        long StorageQuotaBytes,
        DateTimeOffset? StartDate,
        DateTimeOffset? EndDate,
        decimal? PriceAmount,
        string? PriceCurrency,
        string BillingCycle,
        int? UserLimit,
        Guid? AssignedStorageServerId,
        Guid ChangedByPlatformUserId);

    /// <summary>
    /// This body is shared by resume, cancel and activation-key generation.
    /// </summary>
    private sealed record ChangedByRequestBody(Guid ChangedByPlatformUserId);

    private sealed record PauseSubscriptionRequestBody(string Reason, Guid ChangedByPlatformUserId);

    /// <summary>
    /// NewEndDate is the only date this body carries; the start date is not sent with a renewal.
    /// </summary>
    private sealed record RenewSubscriptionRequestBody(DateTimeOffset NewEndDate, Guid ChangedByPlatformUserId);

    private sealed record InviteUserRequestBody(string Email, Guid ChangedByPlatformUserId);

    /// <summary>
    /// The keys are sent as plain strings next to the acting user's id.
    /// </summary>
    private sealed record SendActivationKeyEmailRequestBody(string TenantActivationKey, string SubscriptionActivationKey, Guid ChangedByPlatformUserId);
}
