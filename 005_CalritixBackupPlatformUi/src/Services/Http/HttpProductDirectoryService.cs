/*
 * Connects the product directory screens to the platform API over HTTP. Each public method builds
 * a private request record, sends one GET, POST, PUT or DELETE to a product, category, version,
 * price or agreement route, and maps the JSON reply into the UI's row or option models. Before
 * sending, every public call runs PrepareClient. PrepareClient sets the shared HttpClient's base
 * address once and returns a linked cancellation source that limits the call to the configured
 * timeout. Failed statuses and null single-object bodies become InvalidOperationException. A null
 * list body becomes an empty list.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// <see cref="IProductDirectoryService"/>'in HTTP tabanlı gerçeklemesi. Platform.Api'nin
/// <c>api/products</c>, <c>/versions</c>, <c>/prices</c> rotalarını tüketir.
/// </summary>
public sealed class HttpProductDirectoryService : IProductDirectoryService
{
    /// <summary>
    /// This is the shared client for every call. PrepareClient fills in its BaseAddress and Timeout
    /// the first time it finds BaseAddress unset, so relative routes such as /api/products resolve
    /// against the configured platform address.
    /// </summary>
    private readonly HttpClient httpClient;
    /// <summary>
    /// optionsAccessor.Value is read inside PrepareClient on each call. A null BaseAddress there
    /// makes the call fail before any request is sent.
    /// </summary>
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    /// <summary>
    /// Nothing is checked here. A missing base address only shows up when the first method runs
    /// PrepareClient.
    /// </summary>
    public HttpProductDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<ProductRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        // The discard keeps the linked source alive until the method returns, then disposes it.
        // The same instance is handed out as timeoutCancellation, and its token goes to the send,
        // the error read and the body read, so the whole exchange shares one timeout window.
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // Uses the admin listing route. Each item is mapped with ToRow, the same mapper
        // UpdateAsync and GetByIdAsync use.
        using var response = await httpClient.GetAsync("/api/products/admin", timeoutCancellation.Token).ConfigureAwait(false);
        // On any non-success status, the response is passed to ReadErrorAsync and its result
        // becomes the exception message. This same pattern repeats in every method below.
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        // A JSON body of literal null deserializes to null and is replaced by an empty list, so
        // the caller always receives a list. An empty array also yields an empty result.
        var items = await response.Content.ReadFromJsonAsync<List<ProductResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                    ?? new List<ProductResponse>();
        return items.Select(ToRow).ToList();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ProductCategoryOption>> ListCategoriesAsync(CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // onlyActive=true asks for active categories only. ListCategoriesForAdminAsync calls the
        // same route with false.
        using var response = await httpClient.GetAsync("/api/product-categories?onlyActive=true", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var categories = await response.Content.ReadFromJsonAsync<List<ProductCategoryResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                         ?? new List<ProductCategoryResponse>();
        // Only Id and Name are kept. ProductCount, Code and status from the response are dropped
        // here.
        return categories.Select(c => new ProductCategoryOption(c.Id, c.Name)).ToList();
    }

    /// <summary>Platform'da yeni ürün kategorisi oluşturur.</summary>
    /// <inheritdoc />
    public async Task<ProductCategoryOption> CreateCategoryAsync(string name, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // Only the name is supplied, and Code and Description are sent as JSON nulls.
        // CreateCategoryFullAsync posts the same body type to the same route with all three fields
        // filled from its request.
        var body = new CreateProductCategoryRequestBody(name, Code: null, Description: null);
        using var response = await httpClient.PostAsJsonAsync("/api/product-categories", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var created = await response.Content.ReadFromJsonAsync<ProductCategoryResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // A null body is turned into an exception by the conditional's throw branch, matching the
        // ?? throw form used by the other single-object reads.
        return created is null
            ? throw new InvalidOperationException("Sunucu kategori oluşturma yanıtında beklenen gövdeyi döndürmedi.")
            : new ProductCategoryOption(created.Id, created.Name);
    }

    /// <summary>
    /// Tüm ürün kategorilerini (aktif+pasif) listeler; her biri için ürün sayısı dahil. Aktif
    /// filtresi yok (admin görünümü).
    /// </summary>
    public async Task<IReadOnlyList<ProductCategoryRow>> ListCategoriesForAdminAsync(CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // onlyActive=false requests every category, active or not.
        using var response = await httpClient.GetAsync("/api/product-categories?onlyActive=false", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var items = await response.Content.ReadFromJsonAsync<List<ProductCategoryResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                    ?? new List<ProductCategoryResponse>();
        // ToCategoryRow keeps IsActive and ProductCount, unlike the Id/Name mapping in
        // ListCategoriesAsync.
        return items.Select(ToCategoryRow).ToList();
    }

    public async Task<ProductCategoryRow> CreateCategoryFullAsync(ProductCategoryEditRequest request, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // Name, Code and Description are copied from the edit request. Web-default JsonOptions do
        // not skip nulls, so any null here is written as a JSON null.
        var body = new CreateProductCategoryRequestBody(request.Name, request.Code, request.Description);
        using var response = await httpClient.PostAsJsonAsync("/api/product-categories", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var created = await response.Content.ReadFromJsonAsync<ProductCategoryResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("Sunucu kategori oluşturma yanıtında beklenen gövdeyi döndürmedi.");
        // Returns the server's copy of the new category, including its assigned Id rendered as a
        // string by ToCategoryRow.
        return ToCategoryRow(created);
    }

    public async Task<ProductCategoryRow> UpdateCategoryAsync(Guid categoryId, ProductCategoryEditRequest request, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // All three editable fields are sent with PUT. A null Code or Description in the request
        // is therefore written as null rather than left out.
        var body = new UpdateProductCategoryRequestBody(request.Name, request.Code, request.Description);
        // The Guid is interpolated in its default hyphenated form of hex digits and dashes, such
        // as 3f2504e0-4f89-11d3-9a0c-0305e82c3301, which needs no URL escaping.
        using var response = await httpClient.PutAsJsonAsync($"/api/product-categories/{categoryId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var updated = await response.Content.ReadFromJsonAsync<ProductCategoryResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("Sunucu kategori güncelleme yanıtında beklenen gövdeyi döndürmedi.");
        return ToCategoryRow(updated);
    }

    public async Task ChangeCategoryStatusAsync(Guid categoryId, bool isActive, string reason, string note, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // The flag, reason, note and acting user id all travel in the JSON body posted to the
        // status sub-route. No reply body is read, so success is signalled only by returning
        // without an exception.
        var body = new ChangeProductCategoryStatusRequestBody(isActive, reason, note, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/product-categories/{categoryId}/status", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task DeleteCategoryAsync(Guid categoryId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // This DELETE sends no body, so the acting user id is appended as the
        // changedByPlatformUserId query parameter.
        using var response = await httpClient.DeleteAsync($"/api/product-categories/{categoryId}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task<ProductRow> CreateAsync(ProductEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // The category, pricing basis, update feed URL and acting user id are flattened into one
        // body together with the optional initial version number and initial price amount and
        // currency, so all of them go out in a single POST.
        var body = new CreateProductRequestBody(
            request.Code,
            request.Name,
            request.Description,
            request.CategoryId,
            changedByPlatformUserId,
            request.PricingBasis,
            request.VelopackUpdateFeedUrl,
            request.InitialVersionNumber,
            request.InitialPriceAmount,
            request.InitialPriceCurrency);
        using var response = await httpClient.PostAsJsonAsync("/api/products", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        // The create reply is read as CreatedProductResponse, a narrower shape than
        // ProductResponse.
        var created = await response.Content.ReadFromJsonAsync<CreatedProductResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (created is null)
            throw new InvalidOperationException("Sunucu uygulama oluşturma yanıtında beklenen gövdeyi döndürmedi.");
        // Oluşturma yanıtı tam satırı içermez; ürün, dönen kimlikle sunucudan yeniden okunur.
        return await GetByIdAsync(created.Id, timeoutCancellation.Token).ConfigureAwait(false);
    }

    public async Task<ProductRow> UpdateAsync(Guid productId, ProductEditRequest request, uint expectedVersion, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // expectedVersion is sent in the body's Version field, which has the same uint type that
        // ToRow copies into ProductRow.Version. The update body has no Code field, so this call
        // does not send a product code.
        var body = new UpdateProductRequestBody(request.Name, request.Description, request.CategoryId, expectedVersion, changedByPlatformUserId, request.PricingBasis, request.VelopackUpdateFeedUrl);
        using var response = await httpClient.PutAsJsonAsync($"/api/products/{productId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var updated = await response.Content.ReadFromJsonAsync<ProductResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("Sunucu uygulama güncelleme yanıtında beklenen gövdeyi döndürmedi.");
        // The PUT reply is mapped directly, without the follow-up GET that CreateAsync performs.
        return ToRow(updated);
    }

    public async Task ChangeStatusAsync(Guid productId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // Only the flag and the acting user id are posted, and nothing is read back.
        var body = new ChangeProductStatusRequestBody(isActive, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/products/{productId}/status", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task DeleteAsync(Guid productId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // The acting user id goes in the query string because this DELETE carries no body.
        using var response = await httpClient.DeleteAsync($"/api/products/{productId}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task<IReadOnlyList<ProductVersionRow>> ListVersionsAsync(Guid productId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // Lists all versions of one product under its versions sub-route.
        using var response = await httpClient.GetAsync($"/api/products/{productId}/versions", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var items = await response.Content.ReadFromJsonAsync<List<ProductVersionResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                    ?? new List<ProductVersionResponse>();
        // Each version becomes a row with string ids. IsCurrent and SubscriptionCount pass through
        // unchanged.
        return items.Select(ToVersionRow).ToList();
    }

    public async Task<ProductVersionRow> PublishVersionAsync(Guid productId, string versionNumber, string? releaseNotes, bool markAsCurrent, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // markAsCurrent is passed as a body flag. This body carries no acting user id, unlike the
        // bodies of SetCurrentVersionAsync and UpdateVersionAsync.
        var body = new PublishProductVersionRequestBody(versionNumber, releaseNotes, markAsCurrent);
        using var response = await httpClient.PostAsJsonAsync($"/api/products/{productId}/versions", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var published = await response.Content.ReadFromJsonAsync<ProductVersionResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                        ?? throw new InvalidOperationException("Sunucu versiyon yayınlama yanıtında beklenen gövdeyi döndürmedi.");
        return ToVersionRow(published);
    }

    /// <inheritdoc />
    public async Task<ProductVersionRow> SetCurrentVersionAsync(Guid productId, Guid versionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        var body = new SetCurrentProductVersionRequestBody(changedByPlatformUserId);
        // The version to promote is identified only by the route, and the body carries just the
        // acting user id.
        using var response = await httpClient.PostAsJsonAsync($"/api/products/{productId}/versions/{versionId}/set-current", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        // The reply is the affected version, mapped with ToVersionRow like the list and publish
        // results.
        var set = await response.Content.ReadFromJsonAsync<ProductVersionResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                  ?? throw new InvalidOperationException("Sunucu versiyon güncelleme yanıtında beklenen gövdeyi döndürmedi.");
        return ToVersionRow(set);
    }

    /// <inheritdoc />
    public async Task DeleteVersionAsync(Guid productId, Guid versionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // The acting user id is passed as a query parameter because this DELETE sends no body.
        using var response = await httpClient.DeleteAsync($"/api/products/{productId}/versions/{versionId}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task<ProductVersionRow> UpdateVersionAsync(Guid productId, Guid versionId, string versionNumber, string? releaseNotes, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // versionNumber and releaseNotes are sent in full with PUT, and a null releaseNotes is
        // written as a JSON null.
        var body = new UpdateProductVersionRequestBody(versionNumber, releaseNotes, changedByPlatformUserId);
        using var response = await httpClient.PutAsJsonAsync($"/api/products/{productId}/versions/{versionId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var updated = await response.Content.ReadFromJsonAsync<ProductVersionResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("Sunucu versiyon güncelleme yanıtında beklenen gövdeyi döndürmedi.");
        return ToVersionRow(updated);
    }

    public async Task<IReadOnlyList<ProductPriceRow>> ListPricesAsync(Guid productId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // Lists the prices of one product, including their validity windows and IsCurrent flags.
        using var response = await httpClient.GetAsync($"/api/products/{productId}/prices", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var items = await response.Content.ReadFromJsonAsync<List<ProductPriceResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                    ?? new List<ProductPriceResponse>();
        // A null body falls back to an empty list, as in the other list calls.
        return items.Select(ToPriceRow).ToList();
    }

    /// <summary>
    /// When a caller omits them, vatRatePercent defaults to 20 and isVatIncluded to false. Those
    /// defaults are sent in the body like any other value. storageGigabytesBaseline and
    /// billingCycle default to null and go out as JSON nulls.
    /// </summary>
    public async Task<ProductPriceRow> CreatePriceAsync(Guid productId, decimal amount, string currency, DateTimeOffset effectiveFromUtc, Guid changedByPlatformUserId, int? storageGigabytesBaseline = null, string? billingCycle = null, decimal vatRatePercent = 20m, bool isVatIncluded = false, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        var body = new CreateProductPriceRequestBody(amount, currency, effectiveFromUtc, changedByPlatformUserId, storageGigabytesBaseline, billingCycle, vatRatePercent, isVatIncluded);
        using var response = await httpClient.PostAsJsonAsync($"/api/products/{productId}/prices", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var created = await response.Content.ReadFromJsonAsync<ProductPriceResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("Sunucu fiyat ekleme yanıtında beklenen gövdeyi döndürmedi.");
        return ToPriceRow(created);
    }

    /// <summary>
    /// Takes the same fields and defaults as CreatePriceAsync and PUTs all of them. For example, a
    /// caller that omits vatRatePercent sends 20, even if the stored rate was 18.
    /// </summary>
    public async Task<ProductPriceRow> UpdatePriceAsync(Guid productId, Guid priceId, decimal amount, string currency, DateTimeOffset effectiveFromUtc, Guid changedByPlatformUserId, int? storageGigabytesBaseline = null, string? billingCycle = null, decimal vatRatePercent = 20m, bool isVatIncluded = false, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        var body = new UpdateProductPriceRequestBody(amount, currency, effectiveFromUtc, changedByPlatformUserId, storageGigabytesBaseline, billingCycle, vatRatePercent, isVatIncluded);
        using var response = await httpClient.PutAsJsonAsync($"/api/products/{productId}/prices/{priceId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var updated = await response.Content.ReadFromJsonAsync<ProductPriceResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("Sunucu fiyat güncelleme yanıtında beklenen gövdeyi döndürmedi.");
        return ToPriceRow(updated);
    }

    public async Task DeletePriceAsync(Guid productId, Guid priceId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // The acting user id is carried as a query parameter on this DELETE.
        using var response = await httpClient.DeleteAsync($"/api/products/{productId}/prices/{priceId}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task<ProductPriceRow> ClosePriceAsync(Guid productId, Guid priceId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // No end time is supplied: EffectiveToUtc is always null in this body.
        var body = new CloseProductPriceRequestBody(changedByPlatformUserId, EffectiveToUtc: null);
        using var response = await httpClient.PostAsJsonAsync($"/api/products/{productId}/prices/{priceId}/close", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var closed = await response.Content.ReadFromJsonAsync<ProductPriceResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                     ?? throw new InvalidOperationException("Sunucu fiyat pasife alma yanıtında beklenen gövdeyi döndürmedi.");
        // The returned row is the server's copy of the price after the close call, mapped with
        // ToPriceRow.
        return ToPriceRow(closed);
    }

    public async Task<IReadOnlyList<SubscriptionAgreementVersionRow>> ListAgreementVersionsAsync(Guid productId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // Lists the subscription agreement versions of one product.
        using var response = await httpClient.GetAsync($"/api/products/{productId}/subscription-agreement-versions", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var items = await response.Content.ReadFromJsonAsync<List<SubscriptionAgreementVersionResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                    ?? new List<SubscriptionAgreementVersionResponse>();
        return items.Select(ToAgreementVersionRow).ToList();
    }

    public async Task<SubscriptionAgreementVersionRow> PublishAgreementVersionAsync(Guid productId, string versionLabel, string text, bool markAsCurrent, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // Posts the version label, the full agreement text and the current flag. The reply is
        // mapped with ToAgreementVersionRow.
        var body = new PublishSubscriptionAgreementRequestBody(versionLabel, text, markAsCurrent);
        using var response = await httpClient.PostAsJsonAsync($"/api/products/{productId}/subscription-agreement-versions", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var published = await response.Content.ReadFromJsonAsync<SubscriptionAgreementVersionResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                        ?? throw new InvalidOperationException("Sunucu sözleşme versiyonu yayınlama yanıtında beklenen gövdeyi döndürmedi.");
        return ToAgreementVersionRow(published);
    }

    public async Task<SubscriptionAgreementVersionRow> SetCurrentAgreementVersionAsync(Guid productId, Guid versionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // The agreement version is identified by the route, and the body holds only the acting
        // user id.
        var body = new SetCurrentSubscriptionAgreementRequestBody(changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/products/{productId}/subscription-agreement-versions/{versionId}/set-current", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var set = await response.Content.ReadFromJsonAsync<SubscriptionAgreementVersionResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                  ?? throw new InvalidOperationException("Sunucu sözleşme versiyonu güncelleme yanıtında beklenen gövdeyi döndürmedi.");
        return ToAgreementVersionRow(set);
    }

    public async Task DeleteAgreementVersionAsync(Guid productId, Guid versionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var _ = PrepareClient(cancellationToken, out var timeoutCancellation);
        // The acting user id is passed in the query string, as in the other DELETE calls.
        using var response = await httpClient.DeleteAsync($"/api/products/{productId}/subscription-agreement-versions/{versionId}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// Converts both Guid ids to strings in default hyphenated form and copies the other fields
    /// unchanged. It is shared by the list, publish, set-current and update version calls.
    /// </summary>
    private static ProductVersionRow ToVersionRow(ProductVersionResponse v) =>
        new()
        {
            VersionId = v.Id.ToString(),
            ProductId = v.ProductId.ToString(),
            VersionNumber = v.VersionNumber,
            ReleaseNotes = v.ReleaseNotes,
            ReleasedAtUtc = v.ReleasedAtUtc,
            IsCurrent = v.IsCurrent,
            SubscriptionCount = v.SubscriptionCount
        };

    /// <summary>
    /// Same conversion as ToVersionRow for agreement versions. The full Text and AcceptanceCount
    /// are carried into the row.
    /// </summary>
    private static SubscriptionAgreementVersionRow ToAgreementVersionRow(SubscriptionAgreementVersionResponse v) =>
        new()
        {
            VersionId = v.Id.ToString(),
            ProductId = v.ProductId.ToString(),
            VersionLabel = v.VersionLabel,
            Text = v.Text,
            PublishedAtUtc = v.PublishedAtUtc,
            IsCurrent = v.IsCurrent,
            AcceptanceCount = v.AcceptanceCount
        };

    /// <summary>
    /// Fetches one product and maps it with ToRow. It does not call PrepareClient, so it depends on
    /// the caller having already set the client's base address and passed a bounded token.
    /// CreateAsync is its only caller here.
    /// </summary>
    private async Task<ProductRow> GetByIdAsync(Guid productId, CancellationToken cancellationToken)
    {
        using var response = await httpClient.GetAsync($"/api/products/{productId}", cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, cancellationToken).ConfigureAwait(false));
        // A null body here means there is no product to show, so it is raised as an exception
        // rather than returned.
        var found = await response.Content.ReadFromJsonAsync<ProductResponse>(JsonOptions, cancellationToken).ConfigureAwait(false)
                     ?? throw new InvalidOperationException("Sunucu uygulama yanıtında beklenen gövdeyi döndürmedi.");
        return ToRow(found);
    }

    /// <summary>
    /// Returns the linked source and also hands the same instance out through timeoutCancellation.
    /// Callers bind the return value to a using so it is disposed at method exit, and take the
    /// token from the out variable.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken, out CancellationTokenSource timeoutCancellation)
    {
        var options = optionsAccessor.Value;
        // This check runs on every call before the client is touched, so a missing address fails
        // with a configuration message before any request is sent.
        if (options.BaseAddress is null)
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        // This runs only while the client has no base address. Once set, later calls leave the
        // client's BaseAddress as it is, even if options.BaseAddress now holds a different value.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            // The client-wide timeout is disabled so the linked source below is the only deadline.
            // Otherwise, with TimeoutSeconds at 300, HttpClient's default 100-second timeout would
            // end the request first.
            httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        }
        // Linking makes the request stop when either the caller's token is cancelled or the timer
        // below fires.
        timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A TimeoutSeconds of zero or less falls back to 30 seconds: 0 or -5 gives 30, and 45
        // gives 45. The timer starts here, so the window also covers reading the error or response
        // body after the send.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    /// <summary>
    /// Delegates to the shared PlatformApiErrorReader with this class's JsonOptions. Every public
    /// method uses the result as its InvalidOperationException message.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Converts Id and CategoryId to strings and copies the rest. The nullable version and price
    /// fields stay null when the response has them as null.
    /// </summary>
    private static ProductRow ToRow(ProductResponse p) =>
        new()
        {
            ProductId = p.Id.ToString(),
            Code = p.Code,
            Name = p.Name,
            Description = p.Description,
            CategoryId = p.CategoryId.ToString(),
            CategoryName = p.CategoryName,
            IsActive = p.IsActive,
            Version = p.Version,
            ActiveTenantCount = p.ActiveTenantCount,
            CurrentVersionNumber = p.CurrentVersionNumber,
            PricingBasis = p.PricingBasis,
            CurrentPriceAmount = p.CurrentPriceAmount,
            CurrentPriceCurrency = p.CurrentPriceCurrency,
            VelopackUpdateFeedUrl = p.VelopackUpdateFeedUrl
        };

    /// <summary>
    /// Copies the amount, validity window and VAT fields as they are. EffectiveToUtc and
    /// StorageGigabytesBaseline stay null when the response has none.
    /// </summary>
    private static ProductPriceRow ToPriceRow(ProductPriceResponse pr) =>
        new()
        {
            PriceId = pr.Id.ToString(),
            ProductId = pr.ProductId.ToString(),
            Amount = pr.Amount,
            Currency = pr.Currency,
            EffectiveFromUtc = pr.EffectiveFromUtc,
            EffectiveToUtc = pr.EffectiveToUtc,
            IsCurrent = pr.IsCurrent,
            SubscriptionCount = pr.SubscriptionCount,
            StorageGigabytesBaseline = pr.StorageGigabytesBaseline,
            BillingCycle = pr.BillingCycle,
            VatRatePercent = pr.VatRatePercent,
            IsVatIncluded = pr.IsVatIncluded
        };

    /// <summary>
    /// Keeps every category field, including IsActive and ProductCount, with the Guid id turned
    /// into a string.
    /// </summary>
    private static ProductCategoryRow ToCategoryRow(ProductCategoryResponse c) =>
        new()
        {
            CategoryId = c.Id.ToString(),
            Name = c.Name,
            Code = c.Code,
            Description = c.Description,
            IsActive = c.IsActive,
            ProductCount = c.ProductCount
        };

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching. For example,
    /// ChangedByPlatformUserId is written as changedByPlatformUserId, and a reply field
    /// productCount binds to ProductCount. Numbers may also be read from JSON strings. One static
    /// instance is shared by every serialize and deserialize call and by ReadErrorAsync.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Shape of a full product reply from the list, update and single-product routes. Its uint
    /// Version flows into ProductRow.Version.
    /// </summary>
    private sealed record ProductResponse(
        Guid Id,
        string Code,
        string Name,
        string? Description,
        Guid CategoryId,
        string? CategoryName,
        bool IsActive,
        uint Version,
        int ActiveTenantCount,
        string? CurrentVersionNumber,
        string PricingBasis,
        decimal? CurrentPriceAmount,
        string? CurrentPriceCurrency,
        string? VelopackUpdateFeedUrl);

    /// <summary>
    /// Shape of a price reply. EffectiveToUtc is null for a price with no end, and IsCurrent and
    /// SubscriptionCount come from the server.
    /// </summary>
    private sealed record ProductPriceResponse(
        Guid Id,
        Guid ProductId,
        decimal Amount,
        string Currency,
        DateTimeOffset EffectiveFromUtc,
        DateTimeOffset? EffectiveToUtc,
        bool IsCurrent,
        int SubscriptionCount,
        int? StorageGigabytesBaseline,
        string BillingCycle,
        decimal VatRatePercent,
        bool IsVatIncluded);

    /// <summary>
    /// Shape of a product version reply, shared by the list, publish, set-current and update
    /// version calls.
    /// </summary>
    private sealed record ProductVersionResponse(
        Guid Id,
        Guid ProductId,
        string VersionNumber,
        string? ReleaseNotes,
        DateTimeOffset ReleasedAtUtc,
        bool IsCurrent,
        int SubscriptionCount);

    /// <summary>
    /// Shape of an agreement version reply, carrying the full text along with its label and
    /// AcceptanceCount.
    /// </summary>
    private sealed record SubscriptionAgreementVersionResponse(
        Guid Id,
        Guid ProductId,
        string VersionLabel,
        string Text,
        DateTimeOffset PublishedAtUtc,
        bool IsCurrent,
        int AcceptanceCount);

    /// <summary>
    /// Body for publishing an agreement version. The properties serialize as versionLabel, text and
    /// markAsCurrent.
    /// </summary>
    private sealed record PublishSubscriptionAgreementRequestBody(string VersionLabel, string Text, bool MarkAsCurrent);

    /// <summary>
    /// Body for the agreement set-current call, holding only the acting user id.
    /// </summary>
    private sealed record SetCurrentSubscriptionAgreementRequestBody(Guid ChangedByPlatformUserId);

    /// <summary>
    /// Body for the product version set-current call, with the same single field as the agreement
    /// variant.
    /// </summary>
    private sealed record SetCurrentProductVersionRequestBody(Guid ChangedByPlatformUserId);

    /// <summary>
    /// Body for editing a version. A null ReleaseNotes is written as a JSON null.
    /// </summary>
    private sealed record UpdateProductVersionRequestBody(string VersionNumber, string? ReleaseNotes, Guid ChangedByPlatformUserId);

    /// <summary>
    /// Body for publishing a product version, with no acting user field.
    /// </summary>
    private sealed record PublishProductVersionRequestBody(string VersionNumber, string? ReleaseNotes, bool MarkAsCurrent);

    /// <summary>
    /// Narrow create reply. CreateAsync takes its Id for the follow-up lookup.
    /// </summary>
    private sealed record CreatedProductResponse(Guid Id, string Code, string Name);

    /// <summary>
    /// Serves both the Id/Name option mapping and the full admin row mapping.
    /// </summary>
    private sealed record ProductCategoryResponse(Guid Id, string Name, string Code, string Description, bool IsActive, int ProductCount);

    /// <summary>
    /// Body for creating a category. Code and Description may be null, as CreateCategoryAsync
    /// always sends them.
    /// </summary>
    private sealed record CreateProductCategoryRequestBody(string Name, string? Code, string? Description);

    /// <summary>
    /// Same three fields as the create body, sent with PUT to one category.
    /// </summary>
    private sealed record UpdateProductCategoryRequestBody(string Name, string? Code, string? Description);

    /// <summary>
    /// Body for changing category status. Reason and Note are declared nullable here.
    /// </summary>
    private sealed record ChangeProductCategoryStatusRequestBody(bool IsActive, string? Reason, string? Note, Guid ChangedByPlatformUserId);

    /// <summary>
    /// Body for creating a product. The last three fields optionally describe an initial version
    /// and price.
    /// </summary>
    private sealed record CreateProductRequestBody(string Code, string Name, string? Description, Guid CategoryId, Guid ChangedByPlatformUserId, string PricingBasis, string? VelopackUpdateFeedUrl, string? InitialVersionNumber, decimal? InitialPriceAmount, string? InitialPriceCurrency);

    /// <summary>
    /// Version carries UpdateAsync's expectedVersion. Unlike the create body, there is no Code
    /// field.
    /// </summary>
    private sealed record UpdateProductRequestBody(string Name, string? Description, Guid CategoryId, uint Version, Guid ChangedByPlatformUserId, string PricingBasis, string? VelopackUpdateFeedUrl);

    /// <summary>
    /// Price creation body. It has the same eight fields in the same order as
    /// UpdateProductPriceRequestBody.
    /// </summary>
    private sealed record CreateProductPriceRequestBody(decimal Amount, string Currency, DateTimeOffset EffectiveFromUtc, Guid ChangedByPlatformUserId, int? StorageGigabytesBaseline, string? BillingCycle, decimal VatRatePercent, bool IsVatIncluded);

    /// <summary>
    /// Close body. ClosePriceAsync always sets EffectiveToUtc to null.
    /// </summary>
    private sealed record CloseProductPriceRequestBody(Guid ChangedByPlatformUserId, DateTimeOffset? EffectiveToUtc);

    /// <summary>
    /// Price update body. It matches the create body field for field.
    /// </summary>
    private sealed record UpdateProductPriceRequestBody(decimal Amount, string Currency, DateTimeOffset EffectiveFromUtc, Guid ChangedByPlatformUserId, int? StorageGigabytesBaseline, string? BillingCycle, decimal VatRatePercent, bool IsVatIncluded);

    /// <summary>
    /// Product status body, holding only the flag and the acting user id.
    /// </summary>
    private sealed record ChangeProductStatusRequestBody(bool IsActive, Guid ChangedByPlatformUserId);
}
