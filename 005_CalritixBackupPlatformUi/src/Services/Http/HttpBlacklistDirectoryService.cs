/*
 * Wraps the platform API's blacklisted-identity endpoints for the UI: listing entries, adding one,
 * deleting one and listing the change activity. Every public method first calls PrepareClient,
 * which fills in the shared HttpClient's base address on first use and returns a linked
 * cancellation source carrying a per-call timeout. The request is then sent under that token. A
 * non-success status becomes an InvalidOperationException holding the message extracted from the
 * response, and JSON bodies are mapped into UI row models.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpBlacklistDirectoryService : IBlacklistDirectoryService
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive property matching. The same instance
    /// serialises requests and parses both success and error bodies.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpBlacklistDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    /// <summary>
    /// The timeout source is disposed when the method returns, which also stops its timer.
    /// </summary>
    public async Task<IReadOnlyList<BlacklistedIdentityRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync("/api/blacklisted-identities", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // A body that is JSON null yields an empty list instead of throwing.
        var body = await response.Content.ReadFromJsonAsync<List<BlacklistedIdentityResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
            ?? new List<BlacklistedIdentityResponse>();
        return body.Select(ToRow).ToList();
    }

    public async Task<BlacklistedIdentityRow> CreateAsync(
        BlacklistedIdentityAddRequest request,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        // The acting user's id is sent in the body next to the request fields, which are copied
        // unchanged.
        var body = new CreateBlacklistedIdentityRequestBody(
            request.Kind,
            request.Value,
            request.Reason,
            changedByPlatformUserId);

        using var response = await httpClient.PostAsJsonAsync(
            "/api/blacklisted-identities",
            body,
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // Unlike the list methods, a null body here is treated as a failure, because the caller
        // expects the created row back.
        var created = await response.Content.ReadFromJsonAsync<BlacklistedIdentityResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu kara liste kaydı oluşturma yanıtında beklenen gövdeyi döndürmedi.");
        return ToRow(created);
    }

    public async Task DeleteAsync(
        Guid blacklistedIdentityId,
        Guid changedByPlatformUserId,
        string reason,
        CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        // The acting user and the reason travel in the query string. Only the reason is escaped,
        // since a Guid prints as hex digits and hyphens. For example, the reason "spam & abuse" is
        // sent as spam%20%26%20abuse. A null reason makes Uri.EscapeDataString throw
        // ArgumentNullException before any request is sent.
        var endpoint =
            $"/api/blacklisted-identities/{blacklistedIdentityId}?changedByPlatformUserId={changedByPlatformUserId}&reason={Uri.EscapeDataString(reason)}";
        using var response = await httpClient.DeleteAsync(endpoint, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task<IReadOnlyList<BlacklistActivityRow>> ListActivityAsync(CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync(
            "/api/blacklisted-identities/activity",
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var body = await response.Content
                .ReadFromJsonAsync<List<BlacklistActivityResponse>>(JsonOptions, timeoutCancellation.Token)
                .ConfigureAwait(false)
            ?? new List<BlacklistActivityResponse>();

        // ChangedByDisplay is just the user Guid as text; no name lookup happens here.
        return body
            .Select(r => new BlacklistActivityRow
            {
                EntityId = r.EntityId,
                Action = r.Action,
                ChangedByPlatformUserId = r.ChangedByPlatformUserId,
                ChangedByDisplay = r.ChangedByPlatformUserId.ToString(),
                Detail = r.Detail,
                ChangedAtUtc = r.ChangedAtUtc
            })
            .ToList();
    }

    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        PlatformApiOptions opts = optionsAccessor.Value;
        // Options are read on every call, so a missing address fails before any network request is
        // made.
        if (opts.BaseAddress is null)
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");

        // The base address is set only while the client has none, so an address configured
        // elsewhere is kept. The client timeout is made infinite so that the per-call token below
        // governs timeouts instead of HttpClient's own default.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = opts.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // Linking means either the caller's token or the timer cancels the request. A
        // TimeoutSeconds of zero or less falls back to 30 seconds, while a value of 10 gives 10
        // seconds. The caller owns the returned source and must dispose it.
        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(opts.TimeoutSeconds > 0 ? opts.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    /// <summary>
    /// Error text extraction is delegated so that all methods report failures the same way.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// The server's Guid id is exposed to the UI as a string.
    /// </summary>
    private static BlacklistedIdentityRow ToRow(BlacklistedIdentityResponse r) => new()
    {
        BlacklistedIdentityId = r.Id.ToString(),
        Kind = r.Kind,
        Value = r.Value,
        Reason = r.Reason,
        CreatedAtUtc = r.CreatedAtUtc
    };

    /// <summary>
    /// The shape of one blacklist entry as returned by the API.
    /// </summary>
    private sealed record BlacklistedIdentityResponse(
        Guid Id,
        string Kind,
        string Value,
        string? Reason,
        DateTimeOffset CreatedAtUtc);

    /// <summary>
    /// The JSON sent when creating an entry.
    /// </summary>
    private sealed record CreateBlacklistedIdentityRequestBody(
        string Kind,
        string Value,
        string? Reason,
        Guid ChangedByPlatformUserId);

    /// <summary>
    /// One activity record as returned by the activity endpoint.
    /// </summary>
    private sealed record BlacklistActivityResponse(
        Guid EntityId,
        string Action,
        Guid ChangedByPlatformUserId,
        string Detail,
        DateTimeOffset ChangedAtUtc);
}
