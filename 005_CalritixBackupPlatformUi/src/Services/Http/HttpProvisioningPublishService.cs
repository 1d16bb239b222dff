/*
 * Publishes an encrypted provisioning file for a product to the platform API. PrepareClient checks
 * the configuration, binds the HttpClient on first use and returns a timeout-linked token source.
 * PublishAsync then posts the file content with the acting platform user's id and reads back the
 * result. A non-success status becomes an InvalidOperationException carrying the server's error
 * text.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Shared.Platform;
using Calritix.Backup.Infrastructure.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpProvisioningPublishService : IProvisioningPublishService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpProvisioningPublishService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<ProvisioningPublishResult> PublishAsync(
        string productCode,
        string encFileContent,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default)
    {
        // The using declaration disposes the source when the method exits, after the response body
        // has been read under its token.
        using var timeoutCancellation = PrepareClient(cancellationToken);

        var body = new PublishProvisioningRequestBody(
            EncFileContent: encFileContent,
            ChangedByPlatformUserId: changedByPlatformUserId);

        // The product code is URI-escaped, so characters such as '/' or spaces stay inside one
        // path segment.
        using var response = await httpClient.PostAsJsonAsync(
            $"/api/products/{Uri.EscapeDataString(productCode)}/provisioning/publish",
            body,
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var result = await response.Content.ReadFromJsonAsync<ProvisioningPublishResult>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // A JSON null body raises an exception instead of returning null.
        return result ?? throw new InvalidOperationException("Sunucu boş yanıt döndü.");
    }

    /// <summary>
    /// Throws before touching the client when no base address is configured. A non-positive
    /// TimeoutSeconds means 30 seconds. The returned source cancels at that deadline or when the
    /// caller's token does, and whoever receives it must dispose it.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");

        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    private static Task<string> ReadErrorAsync(
        HttpResponseMessage response,
        CancellationToken cancellationToken)
    {
        return PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);
    }

    /// <summary>
    /// Serialized with the web defaults, so the properties are sent camelCased as encFileContent
    /// and changedByPlatformUserId.
    /// </summary>
    private sealed record PublishProvisioningRequestBody(string EncFileContent, Guid ChangedByPlatformUserId);
}
