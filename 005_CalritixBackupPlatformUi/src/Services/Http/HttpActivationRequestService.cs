/*
 * Calls the platform API's activation-request endpoints on behalf of the admin UI and maps the
 * JSON replies into UI models and result records. Every public method builds a method, path and
 * optional anonymous body and passes them to SendAsync. SendAsync sets the shared HttpClient's
 * base address on first use, applies a per-call timeout, and turns any non-success status into an
 * InvalidOperationException carrying the server's error text. Successful replies are read with the
 * same web-default JSON options into private records, then copied field by field. Approving and
 * rejecting also need a signed-in session, because they send the current admin's user id.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Calritix.Backup.Infrastructure.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// Has no state of its own beyond the injected services; each call is independent apart from the
/// one-time client setup inside SendAsync.
/// </summary>
public sealed class HttpActivationRequestService : IActivationRequestService
{
    /// <summary>
    /// Web defaults give camelCase names on write and case-insensitive matching on read. The same
    /// instance serves request bodies, responses and the error reader, so serializer metadata is
    /// cached once.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new(System.Text.Json.JsonSerializerDefaults.Web);
    /// <summary>
    /// The lookup uses the default ordinal, case-sensitive comparer, so "approved" would not match
    /// "Approved" and would be shown unchanged.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> StatusDisplayNames =
        new Dictionary<string, string>
        {
            ["Requested"] = "Talep Edildi",
            ["PendingApproval"] = "Onay Bekliyor",
            ["AwaitingClientOtp"] = "Kiracı OTP Onayı Bekliyor",
            ["Approved"] = "Onaylandı",
            ["Rejected"] = "Reddedildi",
            ["Issued"] = "Üretildi",
            ["Delivered"] = "İletildi"
        };

    /// <summary>
    /// This client is shared and changed on first use. HttpClient rejects changes to BaseAddress or
    /// Timeout once it has sent a request, which is why SendAsync sets them only while BaseAddress
    /// is still null.
    /// </summary>
    private readonly HttpClient httpClient;
    /// <summary>
    /// The accessor is kept instead of its Value, so the options are read again on every request.
    /// </summary>
    private readonly IOptions<PlatformApiOptions> optionsAccessor;
    private readonly IPlatformSessionStore sessionStore;

    public HttpActivationRequestService(
        HttpClient httpClient,
        IOptions<PlatformApiOptions> options,
        IPlatformSessionStore sessionStore)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
        this.sessionStore = sessionStore;
    }

    /// <summary>
    /// Returns whatever list the server gives for this path; no filtering by status happens on the
    /// client side.
    /// </summary>
    public async Task<IReadOnlyList<ActivationRequestRow>> ListPendingAsync(
        CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Get, "/api/activation-requests", null, cancellationToken)
            .ConfigureAwait(false);
        // A JSON body of literal null deserializes to null, and the fallback turns that into an
        // empty list instead of failing.
        var rows = await response.Content
            .ReadFromJsonAsync<List<ActivationRequestResponse>>(JsonOptions, cancellationToken)
            .ConfigureAwait(false)
        ?? [];
        // StatusText takes the display label when the status code is in the table; any other code,
        // for example one added on the server later, is shown as its raw text.
        return rows
            .Select(r => new ActivationRequestRow
            {
                RequestId = r.Id.ToString(),
                ProductName = r.ProductName,
                CompanyName = r.CompanyName,
                ContactEmail = r.ContactEmail,
                TenantId = r.TenantId?.ToString(),
                RequestedAtUtc = r.RequestedAtUtc,
                DecidedAtUtc = r.DecidedAtUtc,
                Status = r.Status,
                StatusText = StatusDisplayNames.TryGetValue(r.Status, out var statusText)
                    ? statusText
                    : r.Status,
                ApprovalNote = r.ApprovalNote,
                LegalName = r.LegalName,
                EntityType = r.EntityType,
                TaxOrNationalId = r.TaxOrNationalId,
                TaxOffice = r.TaxOffice,
                ContactPersonName = r.ContactPersonName,
                ContactPhone = r.ContactPhone,
                PreferredContactMethod = r.PreferredContactMethod,
                CountryIso2Code = r.CountryIso2Code,
                ProvinceName = r.ProvinceName,
                DistrictName = r.DistrictName,
                PostalCode = r.PostalCode,
                AddressLine = r.AddressLine,
                BillingSameAsContactAddress = r.BillingSameAsContactAddress,
                BillingCountryIso2Code = r.BillingCountryIso2Code,
                BillingProvinceName = r.BillingProvinceName,
                BillingDistrictName = r.BillingDistrictName,
                BillingPostalCode = r.BillingPostalCode,
                BillingAddressLine = r.BillingAddressLine,
                UserFullName = r.UserFullName,
                UserEmail = r.UserEmail,
                UserPhone = r.UserPhone,
                MachineName = r.MachineName,
                MachineFingerprint = r.MachineFingerprint
            })
            .ToList();
    }

    /// <summary>
    /// The response body is ignored: finishing without an exception is the only sign of success,
    /// since SendAsync throws on any non-success status.
    /// </summary>
    public async Task ApproveAsync(string requestId, string? note, CancellationToken cancellationToken = default)
    {
        // The session is checked before any network call, so with nobody signed in the call fails
        // at once and nothing is sent.
        var adminId = (sessionStore.Current ?? throw new InvalidOperationException("Onaylamak için oturum açık olmalı.")).UserId;
        // requestId is placed into the path exactly as passed, and the admin id and note go in the
        // JSON body as decidedByAdminUserId and approvalNote.
        using var response = await SendAsync(
                HttpMethod.Post,
                $"/api/activation-requests/{requestId}/approve",
                new { decidedByAdminUserId = adminId, approvalNote = note },
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Mirrors ApproveAsync with the reject path; the note is sent under the same approvalNote
    /// field name.
    /// </summary>
    public async Task RejectAsync(string requestId, string? approvalNote, CancellationToken cancellationToken = default)
    {
        var adminId = (sessionStore.Current ?? throw new InvalidOperationException("Reddetmek için oturum açık olmalı.")).UserId;
        using var response = await SendAsync(
                HttpMethod.Post,
                $"/api/activation-requests/{requestId}/reject",
                new { decidedByAdminUserId = adminId, approvalNote = approvalNote },
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike approve and reject, this needs no session and sends no admin id, only the DELETE for
    /// the given id.
    /// </summary>
    public async Task DeleteAsync(string requestId, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Delete, $"/api/activation-requests/{requestId}", null, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Posts the full offline submission to the collection path. The anonymous property names are
    /// already camelCase, so the JSON keys match them exactly.
    /// </summary>
    public async Task<ActivationRequestImportResult> ImportOfflineRequestAsync(
        ActivationRequestOfflineSubmission submission,
        CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(
                HttpMethod.Post,
                "/api/activation-requests",
                new
                {
                    productCode = submission.ProductCode,
                    companyName = submission.CompanyName,
                    contactEmail = submission.ContactEmail,
                    activationKey = submission.ActivationKey,
                    userFullName = submission.UserFullName,
                    userEmail = submission.UserEmail,
                    userPhone = submission.UserPhone,
                    machineName = submission.MachineName,
                    machineFingerprint = submission.MachineFingerprint,
                    legalName = submission.LegalName,
                    entityType = submission.EntityType,
                    taxOrNationalId = submission.TaxOrNationalId,
                    taxOffice = submission.TaxOffice,
                    contactPersonName = submission.ContactPersonName,
                    contactPhone = submission.ContactPhone,
                    preferredContactMethod = submission.PreferredContactMethod,
                    countryIso2Code = submission.CountryIso2Code,
                    provinceName = submission.ProvinceName,
                    districtName = submission.DistrictName,
                    postalCode = submission.PostalCode,
                    addressLine = submission.AddressLine,
                    billingSameAsContactAddress = submission.BillingSameAsContactAddress,
                    billingCountryIso2Code = submission.BillingCountryIso2Code,
                    billingProvinceName = submission.BillingProvinceName,
                    billingDistrictName = submission.BillingDistrictName,
                    billingPostalCode = submission.BillingPostalCode,
                    billingAddressLine = submission.BillingAddressLine,
                    subscriptionId = submission.SubscriptionId,
                    subscriptionKey = submission.SubscriptionKey
                },
                cancellationToken)
            .ConfigureAwait(false);
        // The response is still open here because the using declaration only disposes it when the
        // method returns.
        var payload = await response.Content
            .ReadFromJsonAsync<ActivationRequestSubmissionResponse>(JsonOptions, cancellationToken)
            .ConfigureAwait(false);
        // This catches a JSON body of null, which would otherwise surface later as a
        // NullReferenceException.
        if (payload is null)
        {
            throw new InvalidOperationException("Sunucudan talep yanıtı okunamadı.");
        }

        // SignedPayloadBase64 from the reply is not copied into the result.
        return new ActivationRequestImportResult(
            payload.RequestId,
            payload.Status,
            payload.TenantId,
            payload.ActivationDocumentId,
            payload.RequiresUserOtp,
            payload.RequiresSubscriptionSelection);
    }

    /// <summary>
    /// Sends the same body as ImportOfflineRequestAsync, but to the preview path, so a caller can
    /// show the server's checks before importing.
    /// </summary>
    public async Task<ActivationRequestPreviewResult> PreviewOfflineRequestAsync(
        ActivationRequestOfflineSubmission submission,
        CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(
                HttpMethod.Post,
                "/api/activation-requests/preview",
                new
                {
                    productCode = submission.ProductCode,
                    companyName = submission.CompanyName,
                    contactEmail = submission.ContactEmail,
                    activationKey = submission.ActivationKey,
                    userFullName = submission.UserFullName,
                    userEmail = submission.UserEmail,
                    userPhone = submission.UserPhone,
                    machineName = submission.MachineName,
                    machineFingerprint = submission.MachineFingerprint,
                    legalName = submission.LegalName,
                    entityType = submission.EntityType,
                    taxOrNationalId = submission.TaxOrNationalId,
                    taxOffice = submission.TaxOffice,
                    contactPersonName = submission.ContactPersonName,
                    contactPhone = submission.ContactPhone,
                    preferredContactMethod = submission.PreferredContactMethod,
                    countryIso2Code = submission.CountryIso2Code,
                    provinceName = submission.ProvinceName,
                    districtName = submission.DistrictName,
                    postalCode = submission.PostalCode,
                    addressLine = submission.AddressLine,
                    billingSameAsContactAddress = submission.BillingSameAsContactAddress,
                    billingCountryIso2Code = submission.BillingCountryIso2Code,
                    billingProvinceName = submission.BillingProvinceName,
                    billingDistrictName = submission.BillingDistrictName,
                    billingPostalCode = submission.BillingPostalCode,
                    billingAddressLine = submission.BillingAddressLine,
                    subscriptionId = submission.SubscriptionId,
                    subscriptionKey = submission.SubscriptionKey
                },
                cancellationToken)
            .ConfigureAwait(false);
        var payload = await response.Content
            .ReadFromJsonAsync<ActivationRequestPreviewResponse>(JsonOptions, cancellationToken)
            .ConfigureAwait(false);
        if (payload is null)
        {
            throw new InvalidOperationException("Sunucudan önizleme yanıtı okunamadı.");
        }

        // The nullable flags pass through unchanged, so a null from the server stays distinct from
        // false in the result.
        return new ActivationRequestPreviewResult(
            payload.ProductFound,
            payload.ProductName,
            payload.HasActivationKey,
            payload.ActivationKeyValid,
            payload.MatchedTenantId,
            payload.MatchedTenantTitle,
            payload.ExistingTenantMatch,
            payload.ValidationError,
            payload.CountryResolved,
            payload.ResolvedCountryName,
            payload.ProvinceResolved,
            payload.ResolvedProvinceName,
            payload.DistrictResolved,
            payload.ResolvedDistrictName,
            payload.RequiresUserOtp);
    }

    /// <summary>
    /// Guid interpolation uses its default hyphenated format in the path, and the body serializes
    /// as {"code": ...}.
    /// </summary>
    public async Task<ActivationRequestImportResult> ImportOtpVerificationAsync(
        Guid requestId,
        string code,
        CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(
                HttpMethod.Post,
                $"/api/activation-requests/{requestId}/verify-client-otp",
                new { code },
                cancellationToken)
            .ConfigureAwait(false);
        var payload = await response.Content
            .ReadFromJsonAsync<ActivationRequestSubmissionResponse>(JsonOptions, cancellationToken)
            .ConfigureAwait(false);
        if (payload is null)
        {
            throw new InvalidOperationException("Sunucudan doğrulama yanıtı okunamadı.");
        }

        // Returns the same result shape as the import call, so a caller can handle both replies
        // with one code path.
        return new ActivationRequestImportResult(
            payload.RequestId,
            payload.Status,
            payload.TenantId,
            payload.ActivationDocumentId,
            payload.RequiresUserOtp,
            payload.RequiresSubscriptionSelection);
    }

    /// <summary>
    /// Bound through its constructor; thanks to the web defaults, JSON names match the parameters
    /// regardless of case. ProductId is read but never mapped into the row.
    /// </summary>
    private sealed record ActivationRequestResponse(
        Guid Id,
        Guid ProductId,
        string ProductName,
        string CompanyName,
        string ContactEmail,
        Guid? TenantId,
        string Status,
        string? ApprovalNote,
        DateTimeOffset RequestedAtUtc,
        DateTimeOffset? DecidedAtUtc,
        string? LegalName,
        string? EntityType,
        string? TaxOrNationalId,
        string? TaxOffice,
        string? ContactPersonName,
        string? ContactPhone,
        string? PreferredContactMethod,
        string? CountryIso2Code,
        string? ProvinceName,
        string? DistrictName,
        string? PostalCode,
        string? AddressLine,
        bool BillingSameAsContactAddress,
        string? BillingCountryIso2Code,
        string? BillingProvinceName,
        string? BillingDistrictName,
        string? BillingPostalCode,
        string? BillingAddressLine,
        string? UserFullName,
        string? UserEmail,
        string? UserPhone,
        string? MachineName,
        string? MachineFingerprint);

    /// <summary>
    /// The defaults of false apply when the server leaves these fields out, because
    /// System.Text.Json uses default parameter values for missing constructor arguments.
    /// </summary>
    private sealed record ActivationRequestSubmissionResponse(
        Guid RequestId,
        string Status,
        Guid? TenantId,
        Guid? ActivationDocumentId,
        string? SignedPayloadBase64,
        bool RequiresUserOtp = false,
        bool RequiresSubscriptionSelection = false);

    /// <summary>
    /// As with the submission record, RequiresUserOtp becomes false when the reply does not include
    /// it.
    /// </summary>
    private sealed record ActivationRequestPreviewResponse(
        bool ProductFound,
        string? ProductName,
        bool HasActivationKey,
        bool? ActivationKeyValid,
        Guid? MatchedTenantId,
        string? MatchedTenantTitle,
        bool ExistingTenantMatch,
        string? ValidationError,
        bool? CountryResolved,
        string? ResolvedCountryName,
        bool? ProvinceResolved,
        string? ResolvedProvinceName,
        bool? DistrictResolved,
        string? ResolvedDistrictName,
        bool RequiresUserOtp = false);
    /// <summary>
    /// On success the caller owns the returned response and must dispose it; on failure it is
    /// disposed here before the exception is thrown.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(
        HttpMethod method,
        string requestUri,
        object? body,
        CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        // Checked on every call, even after the client is configured, so clearing the setting
        // makes later calls fail before any request is sent.
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            // The client-wide timeout is switched off so the per-call token below governs instead.
            // If the client already had a BaseAddress, its own Timeout is left alone and whichever
            // limit is shorter ends the call.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // Linking keeps the caller's cancellation working while adding the timeout; the source is
        // disposed when this method returns.
        using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A TimeoutSeconds of 15 gives 15 seconds, while 0 or a negative value falls back to 30
        // seconds.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        using var request = new HttpRequestMessage(method, requestUri);
        if (body is not null)
        {
            // Without a body, no Content is attached, so GET and DELETE go out with no payload.
            request.Content = JsonContent.Create(body, options: JsonOptions);
        }

        // With the default completion option the whole body is buffered inside this call, so the
        // timeout also covers the download, and callers later read from memory after this token's
        // source is gone.
        var response = await httpClient.SendAsync(request, timeoutCancellation.Token).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        // The error body is read under the same timeout token. Its message becomes the exception
        // text that the UI receives from every public method.
        var message = await PlatformApiErrorReader
            .ReadErrorMessageAsync(response, JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);
        // Disposed before throwing because no caller will ever receive this response.
        response.Dispose();
        throw new InvalidOperationException(message);
    }
}
