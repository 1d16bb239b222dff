/*
 * Fetches a product's signing public key in PEM form from the platform API. It reads the
 * configured base address and timeout, binds them to the HttpClient on first use, and issues a GET
 * request. A non-success status becomes an InvalidOperationException carrying the server's error
 * text. A success is returned only when the response holds a non-blank PEM.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Shared.Platform;
using Calritix.Backup.Infrastructure.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpProductSigningPublicKeyService : IProductSigningPublicKeyService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpProductSigningPublicKeyService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<string> GetPublicKeyPemAsync(string productCode, CancellationToken cancellationToken = default)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");

        // The base address is set only while the client has none. The client's own timeout is
        // disabled, so the per-call linked token below sets the deadline instead.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }
        using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A non-positive TimeoutSeconds falls back to 30 seconds: 0 gives 30, 10 gives 10. The
        // linked source also cancels when the caller's token does.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));

        using var response = await httpClient.GetAsync(
            $"/api/products/{Uri.EscapeDataString(productCode)}/signing-public-key",
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            var message = await PlatformApiErrorReader.ReadErrorMessageAsync(
                response,
                JsonOptions,
                timeoutCancellation.Token).ConfigureAwait(false);
            throw new InvalidOperationException(message);
        }

        var body = await response.Content.ReadFromJsonAsync<ProductSigningPublicKeyResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // A JSON null body or a blank PEM counts as a failure, so an empty key is never returned.
        if (body is null || string.IsNullOrWhiteSpace(body.PublicKeyPem))
            throw new InvalidOperationException("Sunucudan aktivasyon açık anahtarı okunamadı.");

        return body.PublicKeyPem;
    }

    private sealed record ProductSigningPublicKeyResponse(string ProductCode, string PublicKeyPem);
}
