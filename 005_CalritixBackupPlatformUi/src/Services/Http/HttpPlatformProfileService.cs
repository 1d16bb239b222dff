/*
 * Calls the platform API for the signed-in account to read its profile, change its password and
 * sign out. Each public method goes through SendAsync, which sets up the shared client on first
 * use, applies a per-request timeout and turns a failed status into an InvalidOperationException
 * carrying the server's error message. Successful responses go back to the caller, which disposes
 * them. The profile call maps the returned summary into a PlatformProfile, turning the role list
 * into display text.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// Oturum açmış platform hesabı için profil ve parola işlemleri.
/// </summary>
public sealed class HttpPlatformProfileService : IPlatformProfileService
{
    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    /// <summary>
    /// Platform profil servisini oluşturur.
    /// </summary>
    /// <param name="httpClient">Platform API istemcisi.</param>
    /// <param name="options">Platform API ayarları.</param>
    public HttpPlatformProfileService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    /// <inheritdoc />
    public async Task<PlatformProfile> GetProfileAsync(CancellationToken cancellationToken = default)
    {
        // Reads the JSON body of /api/me into the private summary record using the same web
        // serializer settings as requests.
        using var response = await SendAsync(HttpMethod.Get, "/api/me", body: null, cancellationToken).ConfigureAwait(false);
        var summary = await response.Content.ReadFromJsonAsync<PlatformUserSummaryResponse>(JsonOptions, cancellationToken)
            .ConfigureAwait(false);

        // A body of literal JSON null deserializes to null rather than throwing, so it is rejected
        // here.
        if (summary is null)
        {
            throw new InvalidOperationException("Sunucudan profil bilgisi okunamadı.");
        }

        return new PlatformProfile
        {
            EmailAddress = summary.EmailAddress,
            DisplayName = summary.DisplayName,
            RoleText = PlatformRoleDisplay.ToDisplayText(summary.Roles),
            IsActive = summary.IsActive,
            CreatedAtUtc = summary.CreatedAtUtc,
            LastSignInAtUtc = summary.LastSignInAtUtc
        };
    }

    /// <inheritdoc />
    public async Task ChangePasswordAsync(string currentPassword, string newPassword,
        CancellationToken cancellationToken = default)
    {
        // The anonymous object is serialized with web defaults, giving camelCase property names
        // currentPassword and newPassword.
        using var response = await SendAsync(
            HttpMethod.Put,
            "/api/me/password",
            new { currentPassword, newPassword },
            cancellationToken).ConfigureAwait(false);
        response.Dispose();
    }

    /// <inheritdoc />
    public async Task SignOutAsync(CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Post, "/api/auth/sign-out", body: null, cancellationToken)
            .ConfigureAwait(false);
        response.Dispose();
    }

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string requestUri, object? body,
        CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // Only the first call configures the client, so a base address already set elsewhere is
        // kept.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            // The client-wide timeout is disabled because each request is limited by the linked
            // token below instead.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A non-positive TimeoutSeconds falls back to 30 seconds, so a value of 0 gives a
        // 30-second limit; the caller's token can still cancel sooner.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        using var request = new HttpRequestMessage(method, requestUri);

        if (body is not null)
        {
            request.Content = JsonContent.Create(body, options: JsonOptions);
        }

        var response = await httpClient.SendAsync(request, timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            // The error body is read with the same timeout-limited token, before the response is
            // disposed.
            var message = await PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, timeoutCancellation.Token)
                .ConfigureAwait(false);
            response.Dispose();
            throw new InvalidOperationException(message);
        }

        return response;
    }

    /// <summary>
    /// Shape of the /api/me response.
    /// </summary>
    private sealed record PlatformUserSummaryResponse(
        Guid PlatformUserId,
        string EmailAddress,
        string DisplayName,
        IReadOnlyList<string> Roles,
        bool IsActive,
        DateTimeOffset CreatedAtUtc,
        DateTimeOffset? LastSignInAtUtc);

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive property matching.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
}
