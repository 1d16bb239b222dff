/*
 * Wraps the platform's payment REST endpoints for the UI. It covers listing, creating, updating,
 * deleting, approving and rejecting payments, and uploading, listing and downloading their
 * documents. Every public method first calls PrepareClient, which fills in the HttpClient's base
 * address on first use and returns a linked token source that carries a per-call deadline and is
 * disposed when the method ends. Each request then checks the status code and, on failure, throws
 * InvalidOperationException with text extracted by PlatformApiErrorReader. Successful JSON is read
 * into private response records and mapped to UI row models whose identifiers are strings.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpPaymentDirectoryService : IPaymentDirectoryService
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching. They are used for
    /// request bodies, parsed responses and error payloads alike.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    /// <summary>
    /// Value is read inside PrepareClient rather than in the constructor, so a missing base address
    /// fails when a request is made, not when the service is built.
    /// </summary>
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpPaymentDirectoryService(
        HttpClient httpClient,
        IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        this.optionsAccessor = options;
    }

    public async Task<IReadOnlyList<PaymentRow>> ListBySubscriptionAsync(
        Guid subscriptionId,
        CancellationToken cancellationToken = default)
    {
        // The token source cancels when either the caller's token fires or the per-call deadline
        // passes; disposing it at method end releases its timer.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync(
            $"/api/subscriptions/{subscriptionId}/payments", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // A JSON null body yields null here, which becomes an empty list rather than an exception.
        var items = await response.Content.ReadFromJsonAsync<List<PaymentSummaryResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                    ?? [];
        return items.Select(ToRow).ToList();
    }

    public async Task<IReadOnlyList<PaymentRow>> ListAllAsync(CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Same flow as ListBySubscriptionAsync, but the route is not scoped to one subscription.
        using var response = await httpClient.GetAsync("/api/payments", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var items = await response.Content.ReadFromJsonAsync<List<PaymentSummaryResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                    ?? [];
        return items.Select(ToRow).ToList();
    }

    public async Task<Guid> CreateAsync(
        Guid subscriptionId,
        decimal amount,
        string currency,
        DateTimeOffset billingPeriodStart,
        DateTimeOffset billingPeriodEnd,
        DateTimeOffset dueAtUtc,
        string method,
        string reference,
        string note,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var request = new CreatePaymentRequestBody(amount, currency, billingPeriodStart, billingPeriodEnd, dueAtUtc, method, reference, note);
        using var response = await httpClient.PostAsJsonAsync(
            $"/api/subscriptions/{subscriptionId}/payments", request, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // Only the new id is taken from the returned summary; a literal null body is treated as an
        // error with a fixed message.
        var created = await response.Content.ReadFromJsonAsync<PaymentSummaryResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Platform API boş yanıt döndü.");
        return created.PaymentId;
    }

    public async Task MarkPaidAsync(
        Guid paymentId,
        DateTimeOffset paidAtUtc,
        Guid? assignedStorageServerId,
        bool clearStorageServerAssignment,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Both storage-server fields are passed through as given; this method does no checking of
        // how the id and the clear flag combine.
        var request = new MarkPaidRequestBody(paidAtUtc, assignedStorageServerId, clearStorageServerAssignment);
        using var response = await httpClient.PostAsJsonAsync(
            $"/api/payments/{paymentId}/mark-paid", request, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task RejectAsync(Guid paymentId, string? reason, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // A null reason is serialized as a JSON null value for the reason property.
        var request = new RejectRequestBody(reason);
        using var response = await httpClient.PostAsJsonAsync(
            $"/api/payments/{paymentId}/reject", request, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task ResendApprovalNotificationAsync(Guid paymentId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Passing null content sends a POST with no body, so the payment id in the route is the
        // only input.
        using var response = await httpClient.PostAsync(
            $"/api/payments/{paymentId}/resend-approval-notification",
            content: null,
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task UploadDocumentAsync(
        Guid paymentId,
        string filePath,
        string documentType,
        Guid uploadedByPlatformUserId,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // File.OpenRead throws if the path is missing or unreadable, so nothing is sent in that
        // case; the stream stays open until the request has completed.
        using var fileStream = File.OpenRead(filePath);
        using var fileContent = new StreamContent(fileStream);
        fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

        // Form parts are named file, documentType and uploadedByPlatformUserId. The file part's
        // filename is only the last path segment, so C:\scans\receipt.pdf is sent as receipt.pdf.
        // Disposing the form also disposes its parts.
        using var form = new MultipartFormDataContent
        {
            { fileContent, "file", Path.GetFileName(filePath) },
            { new StringContent(documentType), "documentType" },
            { new StringContent(uploadedByPlatformUserId.ToString()), "uploadedByPlatformUserId" }
        };

        using var response = await httpClient.PostAsync(
            $"/api/payments/{paymentId}/documents", form, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task<IReadOnlyList<PaymentDocumentRow>> ListDocumentsAsync(Guid paymentId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync(
            $"/api/payments/{paymentId}/documents", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var items = await response.Content.ReadFromJsonAsync<List<PaymentDocumentResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                    ?? [];
        // UploadedByPlatformUserId from the response is not carried into the row; the Guids become
        // their default hyphenated string form.
        return items.Select(d => new PaymentDocumentRow
        {
            DocumentId = d.Id.ToString(),
            PaymentId = d.SubscriptionPaymentId.ToString(),
            DocumentType = d.DocumentType,
            OriginalFileName = d.OriginalFileName,
            UploadedAtUtc = d.UploadedAtUtc,
        }).ToList();
    }

    public async Task<string> DownloadDocumentAsync(
        Guid paymentId,
        Guid documentId,
        string originalFileName,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // ResponseHeadersRead returns as soon as headers arrive, so the body is streamed to disk
        // below rather than buffered in memory. The response must stay undisposed until the copy
        // finishes.
        using var response = await httpClient.GetAsync(
            $"/api/payments/{paymentId}/documents/{documentId}/content",
            HttpCompletionOption.ResponseHeadersRead,
            timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // Downloads go to a fixed subfolder of the user's temp directory; CreateDirectory does
        // nothing if that folder already exists.
        var tempDir = Path.Combine(Path.GetTempPath(), "CalritixPaymentDocs");
        Directory.CreateDirectory(tempDir);
        // GetFileName drops any directory part of the server-supplied name, so ../../x.pdf becomes
        // x.pdf. A null name becomes empty, which gives a file named by the id plus an underscore.
        var fileName = Path.GetFileName(originalFileName ?? string.Empty);
        var basePath = Path.GetFullPath(tempDir);
        // The id in N format is 32 hex digits without hyphens, so a document named invoice.pdf is
        // saved as that id, an underscore and invoice.pdf.
        var localPath = Path.GetFullPath(Path.Combine(basePath, $"{documentId:N}_{fileName}"));
        // The resolved file's folder is compared, case-insensitively and with trailing separators
        // removed, against the temp folder itself. If they differ, the name part is discarded and
        // the file is saved under the bare id.
        if (!string.Equals(Path.GetDirectoryName(localPath), basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
        {
            localPath = Path.Combine(basePath, $"{documentId:N}");
        }

        await using var sourceStream = await response.Content.ReadAsStreamAsync(timeoutCancellation.Token).ConfigureAwait(false);
        // File.Create overwrites an earlier download of the same document. Both streams are
        // flushed and closed before the caller receives the path.
        await using var targetStream = File.Create(localPath);
        await sourceStream.CopyToAsync(targetStream, timeoutCancellation.Token).ConfigureAwait(false);
        return localPath;
    }

    public async Task UpdateAsync(
        Guid paymentId,
        decimal amount,
        string currency,
        DateTimeOffset billingPeriodStart,
        DateTimeOffset billingPeriodEnd,
        DateTimeOffset dueAtUtc,
        string method,
        string reference,
        string note,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Same body shape as creation, but sent with PUT to the payment's own route; no response
        // content is read.
        var request = new UpdatePaymentRequestBody(amount, currency, billingPeriodStart, billingPeriodEnd, dueAtUtc, method, reference, note);
        using var response = await httpClient.PutAsJsonAsync(
            $"/api/payments/{paymentId}", request, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task DeleteAsync(Guid paymentId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Only the status code is checked; any body returned on success is ignored.
        using var response = await httpClient.DeleteAsync(
            $"/api/payments/{paymentId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Returns a token source that the caller must dispose. BaseAddress and Timeout are assigned
    /// only while BaseAddress is still unset, so a client that already has a base address keeps it
    /// along with its own timeout.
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
            // The built-in timeout is disabled so that the deadline is governed by the linked
            // token below.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The deadline is never below 60 seconds: a TimeoutSeconds of 30 gives 60, while 120 gives
        // 120. Since CancelAfter starts counting now, the deadline spans the whole call, including
        // reading the body.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(Math.Max(options.TimeoutSeconds, 60)));
        return timeoutCancellation;
    }

    /// <summary>
    /// This is the shared error path for every endpoint, and it uses the same serializer options as
    /// the rest of the class.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Copies the summary field by field, turning Guids into strings; a null
    /// AssignedStorageServerId stays null instead of becoming an empty string.
    /// </summary>
    private static PaymentRow ToRow(PaymentSummaryResponse p) => new()
    {
        PaymentId = p.PaymentId.ToString(),
        SubscriptionId = p.SubscriptionId.ToString(),
        TenantId = p.TenantId.ToString(),
        TenantTitle = p.TenantTitle,
        ProductId = p.ProductId.ToString(),
        ProductName = p.ProductName,
        Amount = p.Amount,
        Currency = p.Currency,
        Status = p.Status,
        DueAtUtc = p.DueAtUtc,
        BillingPeriodStart = p.BillingPeriodStart,
        BillingPeriodEnd = p.BillingPeriodEnd,
        Method = p.Method,
        Provider = p.Provider,
        ProviderTransactionReference = p.ProviderTransactionReference,
        Reference = p.Reference,
        DocumentCount = p.DocumentCount,
        Note = p.Note,
        RejectionReason = p.RejectionReason,
        AssignedStorageServerId = p.AssignedStorageServerId?.ToString(),
        AssignedStorageServerName = p.AssignedStorageServerName,
    };

    /// <summary>
    /// Shape of the payment summary JSON returned by the list and create calls. The last three
    /// parameters default to null, so payloads that omit them still deserialize.
    /// </summary>
    private sealed record PaymentSummaryResponse(
        Guid PaymentId,
        Guid SubscriptionId,
        Guid TenantId,
        string TenantTitle,
        Guid ProductId,
        string ProductName,
        decimal Amount,
        string Currency,
        string Status,
        DateTimeOffset BillingPeriodStart,
        DateTimeOffset BillingPeriodEnd,
        DateTimeOffset DueAtUtc,
        string Method,
        string Provider,
        string ProviderTransactionReference,
        string Reference,
        int DocumentCount,
        string Note,
        string? RejectionReason = null,
        Guid? AssignedStorageServerId = null,
        string? AssignedStorageServerName = null);

    /// <summary>
    /// These private records define the JSON request bodies; with web defaults their property names
    /// go out in camelCase, such as reason or paidAtUtc.
    /// </summary>
    private sealed record RejectRequestBody(string? Reason);
    private sealed record CreatePaymentRequestBody(
        decimal Amount,
        string Currency,
        DateTimeOffset BillingPeriodStart,
        DateTimeOffset BillingPeriodEnd,
        DateTimeOffset DueAtUtc,
        string Method,
        string Reference,
        string Note);

    private sealed record MarkPaidRequestBody(
        DateTimeOffset PaidAtUtc,
        Guid? AssignedStorageServerId,
        bool ClearStorageServerAssignment);

    private sealed record UpdatePaymentRequestBody(
        decimal Amount,
        string Currency,
        DateTimeOffset BillingPeriodStart,
        DateTimeOffset BillingPeriodEnd,
        DateTimeOffset DueAtUtc,
        string Method,
        string Reference,
        string Note);

    /// <summary>
    /// Document metadata as returned by the documents listing; only some of these fields reach
    /// PaymentDocumentRow.
    /// </summary>
    private sealed record PaymentDocumentResponse(
        Guid Id,
        Guid SubscriptionPaymentId,
        string DocumentType,
        string OriginalFileName,
        Guid UploadedByPlatformUserId,
        DateTimeOffset UploadedAtUtc);
}
