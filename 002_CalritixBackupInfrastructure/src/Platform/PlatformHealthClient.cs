/*
 * Probes the platform API's health endpoint and turns the outcome into a status value, never
 * throwing for a missing address or an error status. It applies the same timeout scheme as the
 * bootstrap client: a linked source with a 30-second fallback, and the HttpClient timeout turned
 * off on first use.
 */
using System.Net.Http.Json;
using System.Text.Json;

using Calritix.Backup.Application.Platform;

using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Platform;

public sealed class PlatformHealthClient : IPlatformHealthClient
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly IOptions<Shared.Platform.PlatformApiOptions> optionsAccessor;
    private bool timeoutConfigured;

    public PlatformHealthClient(HttpClient httpClient, IOptions<Shared.Platform.PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<PlatformHealthStatus> CheckAsync(CancellationToken cancellationToken = default)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            // A missing address is reported as unhealthy, not thrown.
            return new PlatformHealthStatus(false, "Platform API adresi ayarlanmadı.");
        }

        // Example: TimeoutSeconds 0 gives a 30-second deadline, and 5 gives 5 seconds.
        var timeoutSeconds = options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30;
        using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
        if (!timeoutConfigured)
        {
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
            timeoutConfigured = true;
        }

        var address = new Uri(options.BaseAddress, "/api/health");
        using var response = await httpClient.GetAsync(address, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // Only the numeric status code goes into the message.
            return new PlatformHealthStatus(false, $"Platform API sağlıklı cevap vermedi: {(int)response.StatusCode}");
        }

        // A zero-length body skips parsing and counts as healthy below.
        var healthResponse = response.Content.Headers.ContentLength == 0
            ? null
            : await response.Content.ReadFromJsonAsync<PlatformHealthResponse>(
                JsonOptions,
                timeoutCancellation.Token)
            .ConfigureAwait(false);

        // With no parsed body the API is treated as healthy, since a success status already proved
        // it reachable.
        return new PlatformHealthStatus(
            healthResponse?.IsHealthy ?? true,
            healthResponse?.Message ?? "Platform API erişilebilir.");
    }

    private sealed record PlatformHealthResponse(bool IsHealthy, string Message);
}
