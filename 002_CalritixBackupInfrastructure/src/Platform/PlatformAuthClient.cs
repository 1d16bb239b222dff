using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

using Calritix.Backup.Application.Platform;

using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Platform;

/// <summary>
/// Signs in to the platform API at PlatformApiOptions.SignInPath. Like the bootstrap client, every
/// request is bounded by a per-call timeout token rather than by HttpClient.Timeout.
/// </summary>
public sealed class PlatformAuthClient : IPlatformAuthClient
{
    /// <summary>
    /// Roles arrive as names ("Admin"); numbers are accepted too.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly HttpClient httpClient;
    private readonly IOptions<Shared.Platform.PlatformApiOptions> optionsAccessor;
    private bool timeoutConfigured;

    public PlatformAuthClient(HttpClient httpClient, IOptions<Shared.Platform.PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    /// <summary>
    /// A refusal because the account already has an open session elsewhere throws
    /// PlatformConcurrentSessionException, so the caller can offer to sign that session out; any
    /// other refusal throws InvalidOperationException with the server's message.
    /// </summary>
    public async Task<PlatformAuthSession> SignInAsync(PlatformSignInRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        if (!timeoutConfigured)
        {
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
            timeoutConfigured = true;
        }

        var timeoutSeconds = options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30;
        using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));

        var address = new Uri(options.BaseAddress, options.SignInPath);
        using var response = await httpClient.PostAsJsonAsync(address, request, JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            var (error, message) = await PlatformApiErrorReader.ReadErrorAsync(response, JsonOptions, timeoutCancellation.Token)
                .ConfigureAwait(false);
            // A concurrent-session code without an expiry is treated as an ordinary refusal.
            if (string.Equals(error?.Code, PlatformErrorCodes.ConcurrentSessionActive, StringComparison.Ordinal)
                && error!.ConflictingSessionExpiresAtUtc is { } activeSessionExpiresAt)
            {
                throw new PlatformConcurrentSessionException(activeSessionExpiresAt);
            }

            throw new InvalidOperationException(message);
        }

        var signIn = await response.Content.ReadFromJsonAsync<PlatformSignInResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu oturum açma yanıtında beklenen gövdeyi döndürmedi.");

        return new PlatformAuthSession(
            signIn.UserId,
            signIn.AccessToken,
            signIn.ExpiresAt,
            signIn.EmailAddress,
            signIn.Roles ?? []);
    }
}
