/*
 * Exposes the platform API's user endpoints through IPlatformUserDirectoryService, turning each
 * call into an HTTP request under /api/platform-users. Every public method first calls
 * PrepareClient, which checks the configured base address, sets it on the injected HttpClient
 * once, and returns a linked cancellation source that enforces the request timeout. A non-success
 * status becomes an InvalidOperationException carrying the message extracted by
 * PlatformApiErrorReader. Successful bodies are deserialized into private response records and
 * mapped to PlatformUserRow by ToRow.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpPlatformUserDirectoryService : IPlatformUserDirectoryService
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching; the same instance
    /// serializes request bodies and reads both success and error responses.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpPlatformUserDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<PlatformUserRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        // The linked source is disposed when the method returns, and its token is passed to
        // sending, error reading and body reading alike, so the timeout bounds the whole exchange.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync("/api/platform-users", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // A JSON null body yields an empty list here, whereas create and update throw when the
        // body is missing.
        var users = await response.Content.ReadFromJsonAsync<List<PlatformUserSummaryResponse>>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false) ?? [];
        return users.Select(ToRow).ToList();
    }

    public async Task<PlatformUserRow> CreateAsync(
        PlatformUserEditRequest request,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // A null InitialPassword is sent as an empty string, so the server decides whether that is
        // accepted.
        var body = new CreatePlatformUserRequestBody(
            request.EmailAddress,
            request.InitialPassword ?? string.Empty,
            request.DisplayName,
            request.Roles);
        using var response = await httpClient.PostAsJsonAsync(
            "/api/platform-users",
            body,
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var user = await response.Content.ReadFromJsonAsync<PlatformUserSummaryResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu platform kullanıcısı oluşturma yanıtında beklenen gövdeyi döndürmedi.");
        return ToRow(user);
    }

    public async Task<PlatformUserRow> UpdateAsync(
        Guid userId,
        PlatformUserEditRequest request,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Only display name and roles are sent; the request's email address and password are not
        // used on update.
        var body = new UpdatePlatformUserRequestBody(request.DisplayName, request.Roles);
        using var response = await httpClient.PutAsJsonAsync(
            $"/api/platform-users/{userId}",
            body,
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var user = await response.Content.ReadFromJsonAsync<PlatformUserSummaryResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu platform kullanıcısı güncelleme yanıtında beklenen gövdeyi döndürmedi.");
        return ToRow(user);
    }

    public async Task ChangeStatusAsync(Guid userId, bool isActive, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // The status change posts to a sub-resource and reads no response body on success.
        using var response = await httpClient.PostAsJsonAsync(
            $"/api/platform-users/{userId}/status",
            new SetPlatformUserStatusRequestBody(isActive),
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task DeleteAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.DeleteAsync($"/api/platform-users/{userId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Returns a source the caller must dispose. The base address is assigned only while the client
    /// has none, so an address set elsewhere is kept; HttpClient rejects changes to these
    /// properties after its first request, which the null check also avoids. The client's own
    /// timeout becomes infinite at that point so only the linked token limits each call.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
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

        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A non-positive TimeoutSeconds falls back to 30 seconds, so 0 gives 30 s and 45 gives 45
        // s; cancelling the caller's token still cancels earlier.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return timeoutCancellation;
    }
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        => PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// The GUID becomes a string, role names are converted by PlatformRoleDisplay, CreatedAtUtc is
    /// dropped and the nullable LastSignInAtUtc passes through as LastLoginAtUtc.
    /// </summary>
    private static PlatformUserRow ToRow(PlatformUserSummaryResponse u) => new()
    {
        UserId = u.PlatformUserId.ToString(),
        DisplayName = u.DisplayName,
        EmailAddress = u.EmailAddress,
        Roles = PlatformRoleDisplay.ParseRoleNames(u.Roles),
        IsActive = u.IsActive,
        LastLoginAtUtc = u.LastSignInAtUtc
    };

    /// <summary>
    /// Roles arrive as plain strings here, while the request bodies below send PlatformUserRole
    /// values.
    /// </summary>
    private sealed record PlatformUserSummaryResponse(
        Guid PlatformUserId,
        string EmailAddress,
        string DisplayName,
        IReadOnlyList<string> Roles,
        bool IsActive,
        DateTimeOffset CreatedAtUtc,
        DateTimeOffset? LastSignInAtUtc);

    private sealed record CreatePlatformUserRequestBody(
        string EmailAddress,
        string InitialPassword,
        string DisplayName,
        IReadOnlyList<PlatformUserRole> Roles);

    private sealed record UpdatePlatformUserRequestBody(
        string DisplayName,
        IReadOnlyList<PlatformUserRole> Roles);

    private sealed record SetPlatformUserStatusRequestBody(bool IsActive);
}
