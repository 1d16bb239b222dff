/*
 * Calls a platform HTTP API to list, create, update, activate or deactivate, issue activation
 * documents for, regenerate activation keys of, and delete tenants, and maps the server's JSON
 * into TenantRow models for the UI. Each public method first calls PrepareClient, which checks the
 * configured API address, sets it on the shared HttpClient once, and returns a linked cancellation
 * source that bounds the whole call. Any non-success status becomes an InvalidOperationException
 * carrying the text extracted by ReadErrorAsync. Bodies are written and read through private
 * positional records using web JSON defaults, and a null body on calls that expect one also
 * throws.
 */
namespace Calritix.Backup.Platform.Ui.Services.Http;

using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;
using System.Net.Http.Json;
using System.Text.Json;

/// <summary>
/// The injected HttpClient is changed in place by PrepareClient on first use. Options are read
/// again on every call, so a missing address fails each call until it is configured.
/// </summary>
public sealed class HttpTenantDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options) : ITenantDirectoryService
{
    public async Task<IReadOnlyList<TenantRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        using HttpResponseMessage response = await httpClient.GetAsync("/api/tenants", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // A JSON null body falls back to an empty list, so callers get zero rows instead of an
        // exception. Each summary is then converted with ToRow.
        List<TenantSummaryResponse> tenants = await response.Content.ReadFromJsonAsync<List<TenantSummaryResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false) ?? [];
        return tenants.Select(ToRow).ToList();
    }

    public async Task<TenantRow> CreateAsync(TenantEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        // The record is positional, so the argument order must match CreateTenantRequestBody's
        // parameter order. The acting user id sits between PreferredContactMethod and the address
        // fields, and unlike the update body there is no Version.
        var body = new CreateTenantRequestBody(
            request.Title,
            request.EntityType,
            request.ContactEmail,
            request.LegalName,
            request.TaxOrNationalId,
            request.TaxOffice,
            request.ContactPersonName,
            request.ContactPhone,
            request.PreferredContactMethod,
            changedByPlatformUserId,
            request.RegionId,
            request.CountryId,
            request.ProvinceId,
            request.DistrictId,
            request.PostalCode,
            request.AddressLine,
            request.BillingSameAsContactAddress,
            request.BillingCountryId,
            request.BillingProvinceId,
            request.BillingDistrictId,
            request.BillingPostalCode,
            request.BillingAddressLine);
        using HttpResponseMessage response = await httpClient.PostAsJsonAsync("/api/tenants", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        TenantSummaryResponse? created = await response.Content.ReadFromJsonAsync<TenantSummaryResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // A success status with a JSON null body is treated as a failure, because there is no
        // tenant to turn into a row.
        return created is null
            ? throw new InvalidOperationException("Sunucu kiracı oluşturma yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(created);
    }

    /// <summary>
    /// expectedVersion is sent as the body's Version field. It has the same uint type that ToRow
    /// copies into TenantRow.Version from the server's response.
    /// </summary>
    public async Task<TenantRow> UpdateAsync(Guid tenantId, TenantEditRequest request, uint expectedVersion, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        // The argument order must match UpdateTenantRequestBody's positions. Version comes right
        // after PreferredContactMethod, ahead of the acting user id.
        var body = new UpdateTenantRequestBody(
            request.Title,
            request.EntityType,
            request.ContactEmail,
            request.LegalName,
            request.TaxOrNationalId,
            request.TaxOffice,
            request.ContactPersonName,
            request.ContactPhone,
            request.PreferredContactMethod,
            expectedVersion,
            changedByPlatformUserId,
            request.RegionId,
            request.CountryId,
            request.ProvinceId,
            request.DistrictId,
            request.PostalCode,
            request.AddressLine,
            request.BillingSameAsContactAddress,
            request.BillingCountryId,
            request.BillingProvinceId,
            request.BillingDistrictId,
            request.BillingPostalCode,
            request.BillingAddressLine);
        using HttpResponseMessage response = await httpClient.PutAsJsonAsync($"/api/tenants/{tenantId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        TenantSummaryResponse? updated = await response.Content.ReadFromJsonAsync<TenantSummaryResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return updated is null
            ? throw new InvalidOperationException("Sunucu kiracı güncelleme yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(updated);
    }

    /// <summary>
    /// Any 2xx status counts as success here, and the response body is never read. Null reason and
    /// note are still serialized, as JSON nulls, because the web defaults do not drop null
    /// properties.
    /// </summary>
    public async Task ChangeStatusAsync(Guid tenantId, bool isActive, string? reason, string? note, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        var body = new ChangeTenantStatusRequestBody(isActive, reason, note, changedByPlatformUserId);
        using HttpResponseMessage response = await httpClient.PostAsJsonAsync($"/api/tenants/{tenantId}/status", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// The tenant id goes in the route, while the product, the issuing user and the optional note
    /// go in the body. The result type is deserialized directly, without a mapping step.
    /// </summary>
    public async Task<TenantActivationIssueResult> IssueActivationAsync(Guid tenantId, Guid productId, Guid issuedByPlatformUserId, string? note, CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        var body = new IssueTenantActivationRequestBody(productId, issuedByPlatformUserId, note);
        using HttpResponseMessage response = await httpClient.PostAsJsonAsync($"/api/tenants/{tenantId}/activation-documents/issue", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        TenantActivationIssueResult? result = await response.Content.ReadFromJsonAsync<TenantActivationIssueResult>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // Null-coalescing throw: a missing body is reported with a fixed message rather than
        // returned as null.
        return result ?? throw new InvalidOperationException("Sunucu aktivasyon üretiminde beklenen gövdeyi döndürmedi.");
    }

    /// <summary>
    /// Only the acting user id is sent. The server's result record is returned as is once it is
    /// non-null.
    /// </summary>
    public async Task<TenantActivationKeyRegenerateResult> RegenerateActivationKeyAsync(Guid tenantId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        var body = new RegenerateActivationKeyRequestBody(changedByPlatformUserId);
        using HttpResponseMessage response = await httpClient.PostAsJsonAsync($"/api/tenants/{tenantId}/activation-key/regenerate", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        TenantActivationKeyRegenerateResult? result = await response.Content.ReadFromJsonAsync<TenantActivationKeyRegenerateResult>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return result ?? throw new InvalidOperationException("Sunucu Aktivasyon Anahtarı üretiminde beklenen gövdeyi döndürmedi.");
    }

    /// <summary>
    /// The DELETE carries no body, and any 2xx response completes the task without reading content.
    /// </summary>
    public async Task DeleteAsync(Guid tenantId, CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource timeoutCancellation = PrepareClient(cancellationToken);
        using HttpResponseMessage response = await httpClient.DeleteAsync($"/api/tenants/{tenantId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Returns a source that each caller disposes through its using declaration, which also stops
    /// the pending timeout timer.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        PlatformApiOptions platformApiOptions = options.Value;
        // This check is against the options, not the client. A missing configured address throws
        // even if the HttpClient already has a BaseAddress from elsewhere.
        if (platformApiOptions.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // HttpClient only allows BaseAddress and Timeout to change before its first request, so
        // they are set just when no address is present yet. The infinite Timeout leaves the linked
        // source below as the only time limit. A client that arrives with its own BaseAddress
        // keeps both its address and its Timeout.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = platformApiOptions.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // Linking means either the caller's token or the timer below cancels the request. The same
        // token also covers reading the error text or the response body.
        CancellationTokenSource timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A positive TimeoutSeconds is used as given. Zero or negative values fall back to 30
        // seconds, so 45 gives 45s and both 0 and -5 give 30s. The timer starts here, before the
        // request is sent.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(platformApiOptions.TimeoutSeconds > 0 ? platformApiOptions.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    /// <summary>
    /// Delegates to the shared error reader with the same serializer options, so error bodies are
    /// parsed with the same naming rules as success bodies.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        Calritix.Backup.Infrastructure.Platform.PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Guid ids become strings, and each nullable Guid stays null through the ?. operator rather
    /// than becoming an empty string. ExpiresAtUtc is always set to null, and CreatedAtUtc from the
    /// response is not copied.
    /// </summary>
    private static TenantRow ToRow(TenantSummaryResponse t) => new()
    {
        TenantId = t.TenantId.ToString(),
        Title = t.Title,
        LegalName = t.LegalName,
        EntityType = t.EntityType,
        TaxOrNationalId = t.TaxOrNationalId,
        TaxOffice = t.TaxOffice,
        ContactEmail = t.ContactEmail,
        ContactPersonName = t.ContactPersonName,
        ContactPhone = t.ContactPhone,
        PreferredContactMethod = t.PreferredContactMethod,
        IsActive = t.IsActive,
        ExpiresAtUtc = null,
        MaxUsers = t.MaxUsers,
        SubscriptionCount = t.SubscriptionCount,
        MachineCount = t.MachineCount,
        UserCount = t.UserCount,
        Version = t.Version,
        RegionId = t.RegionId?.ToString(),
        RegionName = t.RegionName,
        CountryId = t.CountryId?.ToString(),
        CountryName = t.CountryName,
        ProvinceId = t.ProvinceId?.ToString(),
        ProvinceName = t.ProvinceName,
        DistrictId = t.DistrictId?.ToString(),
        DistrictName = t.DistrictName,
        PostalCode = t.PostalCode,
        AddressLine = t.AddressLine,
        BillingSameAsContactAddress = t.BillingSameAsContactAddress,
        BillingCountryId = t.BillingCountryId?.ToString(),
        BillingCountryName = t.BillingCountryName,
        BillingProvinceId = t.BillingProvinceId?.ToString(),
        BillingProvinceName = t.BillingProvinceName,
        BillingDistrictId = t.BillingDistrictId?.ToString(),
        BillingDistrictName = t.BillingDistrictName,
        BillingPostalCode = t.BillingPostalCode,
        BillingAddressLine = t.BillingAddressLine,
        HasActivationKey = t.HasActivationKey,
        ActivationKeyIssuedAtUtc = t.ActivationKeyIssuedAtUtc
    };

    /// <summary>
    /// Web defaults give camelCase property names on write and case-insensitive matching on read.
    /// The one static instance is shared by every call and by the error reader.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Deserialized through its constructor. With the web defaults, JSON properties match the
    /// parameter names without regard to case, and a value the server omits falls back to the
    /// parameter type's default, for example an empty Guid or false.
    /// </summary>
    private sealed record TenantSummaryResponse(
        Guid TenantId,
        string Title,
        string LegalName,
        string EntityType,
        string TaxOrNationalId,
        string TaxOffice,
        string ContactEmail,
        string ContactPersonName,
        string ContactPhone,
        string PreferredContactMethod,
        bool IsActive,
        int MaxUsers,
        int SubscriptionCount,
        int MachineCount,
        int UserCount,
        DateTimeOffset CreatedAtUtc,
        uint Version,
        Guid? RegionId,
        string? RegionName,
        Guid? CountryId,
        string? CountryName,
        Guid? ProvinceId,
        string? ProvinceName,
        Guid? DistrictId,
        string? DistrictName,
        string? PostalCode,
        string? AddressLine,
        bool BillingSameAsContactAddress,
        Guid? BillingCountryId,
        string? BillingCountryName,
        Guid? BillingProvinceId,
        string? BillingProvinceName,
        Guid? BillingDistrictId,
        string? BillingDistrictName,
        string? BillingPostalCode,
        string? BillingAddressLine,
        bool HasActivationKey,
        DateTimeOffset? ActivationKeyIssuedAtUtc);

    /// <summary>
    /// Unlike the response record, PostalCode, AddressLine and the billing text fields are declared
    /// as non-nullable strings here.
    /// </summary>
    private sealed record CreateTenantRequestBody(
        string Title,
        string EntityType,
        string ContactEmail,
        string LegalName,
        string TaxOrNationalId,
        string TaxOffice,
        string ContactPersonName,
        string ContactPhone,
        string PreferredContactMethod,
        Guid ChangedByPlatformUserId,
        Guid? RegionId,
        Guid? CountryId,
        Guid? ProvinceId,
        Guid? DistrictId,
        string PostalCode,
        string AddressLine,
        bool BillingSameAsContactAddress,
        Guid? BillingCountryId,
        Guid? BillingProvinceId,
        Guid? BillingDistrictId,
        string BillingPostalCode,
        string BillingAddressLine);

    private sealed record UpdateTenantRequestBody(
        string Title,
        string EntityType,
        string ContactEmail,
        string LegalName,
        string TaxOrNationalId,
        string TaxOffice,
        string ContactPersonName,
        string ContactPhone,
        string PreferredContactMethod,
        uint Version,
        Guid ChangedByPlatformUserId,
        Guid? RegionId,
        Guid? CountryId,
        Guid? ProvinceId,
        Guid? DistrictId,
        string PostalCode,
        string AddressLine,
        bool BillingSameAsContactAddress,
        Guid? BillingCountryId,
        Guid? BillingProvinceId,
        Guid? BillingDistrictId,
        string BillingPostalCode,
        string BillingAddressLine);

    /// <summary>
    /// Sent to the tenant's status route. IsActive carries the target state rather than a toggle.
    /// </summary>
    private sealed record ChangeTenantStatusRequestBody(
        bool IsActive,
        string? Reason,
        string? Note,
        Guid ChangedByPlatformUserId);

    /// <summary>
    /// The tenant id travels in the route, so only the product, the issuing user and the optional
    /// note are in the body.
    /// </summary>
    private sealed record IssueTenantActivationRequestBody(
        Guid ProductId,
        Guid IssuedByPlatformUserId,
        string? Note);

    /// <summary>
    /// The only body field is the acting user's id, and the tenant is identified by the route.
    /// </summary>
    private sealed record RegenerateActivationKeyRequestBody(Guid ChangedByPlatformUserId);
}
