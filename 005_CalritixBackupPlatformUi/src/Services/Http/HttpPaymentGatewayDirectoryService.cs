/*
 * Wraps the platform API's payment-method and payment-gateway-provider endpoints for the UI. Each
 * public method first calls PrepareClient, which sets up the shared HttpClient and returns a
 * per-call cancellation source with a timeout. It then sends one request and turns any non-success
 * status into an InvalidOperationException carrying the server's error text. Successful JSON
 * bodies are read into private response records and mapped to UI row models by the ToRow
 * overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// Holds no per-request state. The only mutable state is the injected HttpClient's base address and
/// timeout, which PrepareClient sets once.
/// </summary>
public sealed class HttpPaymentGatewayDirectoryService : IPaymentGatewayDirectoryService
{
    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching, so the private
    /// records below map to the API's JSON fields.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Localized labels for known method codes. The lookup ignores case, so "cash" and "CASH" both
    /// match.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> MethodDisplayNames =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Cash"] = "Nakit",
            ["BankTransfer"] = "Havale/EFT",
            ["CreditCard"] = "Kredi Kartı",
            ["OnlinePayment"] = "Online Ödeme",
            ["Other"] = "Diğer"
        };

    public HttpPaymentGatewayDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<PaymentMethodSettingRow>> ListPaymentMethodsAsync(
        CancellationToken cancellationToken = default)
    {
        // Disposing the linked source at the end of the method releases its timer. The same token
        // also covers reading the error or success body, so the timeout spans the whole exchange,
        // not just the headers.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync("/api/payment-methods", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The message comes from the response body through the shared error reader, so callers
            // see the server's own wording.
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var items = await response.Content
            .ReadFromJsonAsync<List<PaymentMethodResponse>>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false) ?? [];
        return items.Select(ToRow).ToList();
    }

    public async Task<PaymentMethodSettingRow> UpdatePaymentMethodAsync(
        string method,
        PaymentMethodEditRequest request,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new UpdatePaymentMethodRequestBody(
            request.IsEnabledForSelfService,
            request.InstructionsText,
            request.IbanNumber);
        using var response = await httpClient.PutAsJsonAsync(
            "/api/payment-methods/" + method,
            body,
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var item = await response.Content
            .ReadFromJsonAsync<PaymentMethodResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);
        // An empty or null success body is treated as a failure, because the caller always expects
        // the updated row back.
        return ToRow(item ?? throw new InvalidOperationException("Sunucu ödeme yöntemi güncelleme yanıtında beklenen gövdeyi döndürmedi."));
    }

    public async Task<IReadOnlyList<PaymentGatewayProviderRow>> ListProvidersAsync(
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync("/api/payment-gateway-providers", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var items = await response.Content
            .ReadFromJsonAsync<List<ProviderResponse>>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false) ?? [];
        return items.Select(ToRow).ToList();
    }

    public async Task<PaymentGatewayProviderRow> CreateProviderAsync(
        PaymentGatewayProviderEditRequest request,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Only creation sends Code. The update body has no Code field, so a provider's code cannot
        // be changed through this service.
        var body = new CreateProviderRequestBody(request.Code, request.DisplayName, request.IsEnabled, request.Parameters);
        using var response = await httpClient.PostAsJsonAsync(
            "/api/payment-gateway-providers",
            body,
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var item = await response.Content
            .ReadFromJsonAsync<ProviderResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);
        return ToRow(item ?? throw new InvalidOperationException("Sunucu ödeme sağlayıcısı oluşturma yanıtında beklenen gövdeyi döndürmedi."));
    }

    public async Task<PaymentGatewayProviderRow> UpdateProviderAsync(
        Guid providerId,
        PaymentGatewayProviderEditRequest request,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // The provider is addressed by its Guid in the path. Only the display name, enabled flag
        // and parameters are sent.
        var body = new UpdateProviderRequestBody(request.DisplayName, request.IsEnabled, request.Parameters);
        using var response = await httpClient.PutAsJsonAsync(
            $"/api/payment-gateway-providers/{providerId}",
            body,
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var item = await response.Content
            .ReadFromJsonAsync<ProviderResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);
        return ToRow(item ?? throw new InvalidOperationException("Sunucu ödeme sağlayıcısı güncelleme yanıtında beklenen gövdeyi döndürmedi."));
    }

    public async Task DeleteProviderAsync(Guid providerId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Any 2xx status counts as success. The response body is never read.
        using var response = await httpClient.DeleteAsync($"/api/payment-gateway-providers/{providerId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Must run before every request. It fails fast with an InvalidOperationException if no base
    /// address is configured, and it returns a source that the caller owns and must dispose.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // Only applied while the client has no base address, so an address already set elsewhere
        // is kept. HttpClient allows these properties to change only before its first request. The
        // client-level timeout is made infinite because the linked token below enforces the time
        // limit instead.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // For example, TimeoutSeconds = 15 cancels after 15 seconds, while 0 or a negative value
        // falls back to 30 seconds. Cancelling the caller's token still cancels the request
        // immediately.
        linked.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return linked;
    }

    /// <summary>
    /// Reuses the same JSON options so error payloads are parsed the same way as success bodies.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// An unknown code such as "Crypto" falls back to the code itself as its display name. A known
    /// code matched in any case, such as "banktransfer", gets its label.
    /// </summary>
    private static PaymentMethodSettingRow ToRow(PaymentMethodResponse r) => new()
    {
        Method = r.Method,
        MethodDisplayName = MethodDisplayNames.GetValueOrDefault(r.Method, r.Method),
        IsEnabledForSelfService = r.IsEnabledForSelfService,
        InstructionsText = r.InstructionsText,
        IbanNumber = r.IbanNumber
    };

    /// <summary>
    /// The Guid is turned into a string for the row. Parameters are passed through as the same
    /// dictionary instance.
    /// </summary>
    private static PaymentGatewayProviderRow ToRow(ProviderResponse r) => new()
    {
        ProviderId = r.Id.ToString(),
        Code = r.Code,
        DisplayName = r.DisplayName,
        IsEnabled = r.IsEnabled,
        Parameters = r.Parameters
    };

    /// <summary>
    /// Wire shape of one payment-method entry, as returned by the list and update endpoints.
    /// </summary>
    private sealed record PaymentMethodResponse(
        string Method,
        bool IsEnabledForSelfService,
        string InstructionsText,
        string IbanNumber);

    /// <summary>
    /// Body of the PUT request. The method code travels in the URL, not here.
    /// </summary>
    private sealed record UpdatePaymentMethodRequestBody(
        bool IsEnabledForSelfService,
        string InstructionsText,
        string IbanNumber);

    /// <summary>
    /// Wire shape of one provider, as returned by the list, create and update endpoints.
    /// </summary>
    private sealed record ProviderResponse(
        Guid Id,
        string Code,
        string DisplayName,
        bool IsEnabled,
        IReadOnlyDictionary<string, string> Parameters);

    /// <summary>
    /// Parameters are taken directly from the edit request's mutable dictionary.
    /// </summary>
    private sealed record CreateProviderRequestBody(
        string Code,
        string DisplayName,
        bool IsEnabled,
        Dictionary<string, string> Parameters);

    /// <summary>
    /// Same as the create body but without Code, which stays fixed after creation.
    /// </summary>
    private sealed record UpdateProviderRequestBody(
        string DisplayName,
        bool IsEnabled,
        Dictionary<string, string> Parameters);
}
