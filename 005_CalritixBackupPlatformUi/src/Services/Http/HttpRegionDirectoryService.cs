/*
 * Implements the region directory as a client of the platform API over HTTP, covering listing,
 * creating, updating, changing the status of and deleting regions. Each public method first calls
 * PrepareClient, which sets up the shared HttpClient and returns a linked cancellation source
 * carrying a per-call deadline. The request and any body reading then run under that token. A
 * non-success status becomes an InvalidOperationException holding the message from
 * PlatformApiErrorReader, and region bodies are mapped by ToRow into UI rows.
 */
#nullable enable
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpRegionDirectoryService : IRegionDirectoryService
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, shared by every request
    /// body, response and error read in this class.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    /// <summary>
    /// The accessor is kept rather than its Value, so BaseAddress and TimeoutSeconds are read again
    /// on every call.
    /// </summary>
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpRegionDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<RegionRow>> ListAsync(bool onlyActive = false, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // The bool is formatted by interpolation, so the query carries "True" or "False".
        using var response = await httpClient.GetAsync($"/api/regions?onlyActive={onlyActive}", timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // A body that is the JSON literal null falls back to an empty list, so callers never get
        // null.
        var rows = await response.Content.ReadFromJsonAsync<List<RegionResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                   ?? new List<RegionResponse>();
        return rows.Select(ToRow).ToList();
    }

    public async Task<RegionRow> CreateAsync(RegionEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new CreateRegionRequestBody(request.Name, request.Code, request.CountryId, request.ProvinceId, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync("/api/regions", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var row = await response.Content.ReadFromJsonAsync<RegionResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // A success status with a null body still fails, because callers expect a row back.
        return row is null
            ? throw new InvalidOperationException("Sunucu bölge oluşturma yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    public async Task<RegionRow> UpdateAsync(Guid regionId, RegionEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new UpdateRegionRequestBody(request.Name, request.Code, request.CountryId, request.ProvinceId, changedByPlatformUserId);
        using var response = await httpClient.PutAsJsonAsync($"/api/regions/{regionId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var row = await response.Content.ReadFromJsonAsync<RegionResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return row is null
            ? throw new InvalidOperationException("Sunucu bölge güncelleme yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    /// <summary>
    /// Only a success status is checked; any response body is ignored.
    /// </summary>
    public async Task ChangeStatusAsync(Guid regionId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new ChangeRegionStatusRequestBody(isActive, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/regions/{regionId}/status", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task DeleteAsync(Guid regionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // DELETE sends no body here, so the acting user id travels in the query string instead.
        using var response = await httpClient.DeleteAsync($"/api/regions/{regionId}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// The options check comes first, so a missing address throws before the client is touched.
    /// Base address and timeout are set only while the client has no base address. After that first
    /// setup these properties are left alone, since HttpClient rejects changes once it has sent a
    /// request. The infinite client timeout leaves the returned token as the only deadline. Callers
    /// own the returned source and dispose it with using.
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
        // Zero or negative TimeoutSeconds falls back to 30, so 0 gives 30 seconds and 10 gives 10
        // seconds. The caller's token can still cancel earlier through the link.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    /// <summary>
    /// The same JsonOptions are passed on so error bodies are read with the same naming rules as
    /// data.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Guids become strings for the UI, and a null ProvinceId stays null instead of becoming an
    /// empty string.
    /// </summary>
    private static RegionRow ToRow(RegionResponse r) => new()
    {
        RegionId = r.Id.ToString(),
        Name = r.Name,
        Code = r.Code,
        CountryId = r.CountryId.ToString(),
        CountryName = r.CountryName,
        ProvinceId = r.ProvinceId?.ToString(),
        ProvinceName = r.ProvinceName,
        IsActive = r.IsActive,
        StorageServerCount = r.StorageServerCount,
        TenantCount = r.TenantCount
    };

    /// <summary>
    /// A null ProvinceId in this response means the region has no province.
    /// </summary>
    private sealed record RegionResponse(Guid Id, string Name, string Code, Guid CountryId, string CountryName, Guid? ProvinceId, string ProvinceName, bool IsActive, int StorageServerCount, int TenantCount);

    private sealed record CreateRegionRequestBody(string Name, string Code, Guid CountryId, Guid? ProvinceId, Guid ChangedByPlatformUserId);

    /// <summary>
    /// Has the same fields as the create body but is kept as a separate type.
    /// </summary>
    private sealed record UpdateRegionRequestBody(string Name, string Code, Guid CountryId, Guid? ProvinceId, Guid ChangedByPlatformUserId);

    private sealed record ChangeRegionStatusRequestBody(bool IsActive, Guid ChangedByPlatformUserId);
}
