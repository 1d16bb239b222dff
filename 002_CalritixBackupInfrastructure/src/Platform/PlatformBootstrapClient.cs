/*
 * Talks to the platform API's authentication endpoints to ask whether first-run setup is still
 * pending and to create the first administrator. Each public call first resolves the options,
 * which checks the base address and switches the HttpClient's own timeout off once. It then builds
 * a per-call cancellation source that is linked to the caller's token and carries its own
 * deadline. Bodies are sent and read as JSON with the web defaults. A rejected admin creation
 * becomes an InvalidOperationException carrying the most specific message found in the response.
 */
using System.Net.Http.Json;
using System.Text.Json;

using Calritix.Backup.Application.Platform;

using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Platform;

public sealed class PlatformBootstrapClient : IPlatformBootstrapClient
{
    /// <summary>
    /// Web defaults give camelCase names on write and case-insensitive matching on read, for both
    /// requests and responses.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly IOptions<Shared.Platform.PlatformApiOptions> optionsAccessor;
    /// <summary>
    /// Set by ResolveOptions so the client timeout is overwritten only on the first call through
    /// this instance.
    /// </summary>
    private bool timeoutConfigured;

    public PlatformBootstrapClient(HttpClient httpClient, IOptions<Shared.Platform.PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    /// <summary>
    /// Yields false, rather than throwing, for any non-success status or a body that deserializes
    /// to null.
    /// </summary>
    public async Task<bool> NeedsBootstrapAsync(CancellationToken cancellationToken = default)
    {
        var options = ResolveOptions();
        using var timeoutCancellation = CreateTimeoutLinkedSource(options, cancellationToken);
        var address = new Uri(options.BaseAddress!, "/api/auth/bootstrap-status");
        using var response = await httpClient.GetAsync(
                address,
                timeoutCancellation.Token)
            .ConfigureAwait(false);
        // The body is read only when the status succeeded, because && short-circuits.
        return response.IsSuccessStatusCode
            && (await response.Content.ReadFromJsonAsync<BootstrapStatusResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false))?.NeedsBootstrap == true;
    }

    public async Task CreateFirstAdminAsync(
        string emailAddress,
        string password,
        string displayName,
        CancellationToken cancellationToken = default)
    {
        var options = ResolveOptions();
        using var timeoutCancellation = CreateTimeoutLinkedSource(options, cancellationToken);
        var address = new Uri(options.BaseAddress!, "/api/auth/bootstrap-admin");
        using var response = await httpClient.PostAsJsonAsync(
                address,
                new BootstrapAdminRequest(emailAddress, password, displayName),
                JsonOptions,
                timeoutCancellation.Token)
            .ConfigureAwait(false);

        // Any non-success status, including 409 or 500, throws; success returns with the body
        // unread.
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await ReadErrorMessageAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Every public call runs this first, so later uses of BaseAddress with the null-forgiving
    /// operator rely on the check here.
    /// </summary>
    private Shared.Platform.PlatformApiOptions ResolveOptions()
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        if (!timeoutConfigured)
        {
            // With the client timeout infinite, the linked source's CancelAfter is the only
            // deadline, so TimeoutSeconds is not capped by HttpClient's default.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
            timeoutConfigured = true;
        }

        return options;
    }

    /// <summary>
    /// The caller owns and disposes the source; it cancels when the caller's token does or when the
    /// deadline passes, and a TimeoutSeconds of 0 or less becomes 30 seconds.
    /// </summary>
    private static CancellationTokenSource CreateTimeoutLinkedSource(
        Shared.Platform.PlatformApiOptions options,
        CancellationToken cancellationToken)
    {
        var timeoutSeconds = options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30;
        var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        source.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
        return source;
    }

    private static async Task<string> ReadErrorMessageAsync(
        HttpResponseMessage response,
        CancellationToken cancellationToken)
    {
        // Example: a 409 Conflict response gives a message ending in "409 Conflict".
        var fallbackMessage = $"Platform API isteği reddetti: {(int)response.StatusCode} {response.ReasonPhrase}";
        // Only an explicit zero length skips parsing; an unknown (null) length still tries to read
        // JSON.
        if (response.Content.Headers.ContentLength == 0)
        {
            return fallbackMessage;
        }

        PlatformErrorResponse? error = null;
        try
        {
            error = await response.Content.ReadFromJsonAsync<PlatformErrorResponse>(
                    JsonOptions,
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (JsonException)
        {
            // A body that is not valid JSON, such as an HTML error page, falls back to the
            // status-based message.
            return fallbackMessage;
        }

        // Message wins over Detail; whitespace-only values count as absent.
        if (!string.IsNullOrWhiteSpace(error?.Message))
        {
            return error.Message;
        }

        return string.IsNullOrWhiteSpace(error?.Detail)
            ? fallbackMessage
            : error.Detail;
    }

    /// <summary>
    /// Matches the camelCase needsBootstrap field under the web serializer options.
    /// </summary>
    private sealed record BootstrapStatusResponse(bool NeedsBootstrap);

    private sealed record BootstrapAdminRequest(string EmailAddress, string Password, string DisplayName);
}
