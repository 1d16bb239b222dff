/*
 * Wraps the central API's country, province and district routes for the UI. Each public method
 * first opens a per-call cancellation source through PrepareClient, which also sets up the
 * injected HttpClient on its first use. It then sends one request whose JSON body comes from a
 * private record, turns a non-success status into InvalidOperationException carrying the text from
 * PlatformApiErrorReader, and maps the private response record to a UI row through a ToRow
 * overload. Status changes and deletes for all three levels go through PostStatusAsync and
 * SendDeleteAsync, which read no body. A deadline or caller cancellation surfaces as
 * OperationCanceledException, not InvalidOperationException.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// Countries, their provinces and the provinces' districts on the central API: a list, create,
/// update, status and delete route per level, plus the one-shot geography sync. Every call throws
/// InvalidOperationException on a missing base address or a non-success response.
/// </summary>
public sealed class HttpCountryDirectoryService : ICountryDirectoryService
{
    /// <summary>
    /// The geography sync imports the whole world in one request and can take minutes, so it gets
    /// its own limit instead of the configured per-call timeout.
    /// </summary>
    private static readonly TimeSpan GeographySyncTimeout = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Web defaults write property names in camelCase and match them case-insensitively when
    /// reading, so ChangedByPlatformUserId goes out as changedByPlatformUserId and an incoming
    /// iso2Code fills Iso2Code. The same options are also handed to the error reader.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// PrepareClient sets BaseAddress and Timeout on this client only while its BaseAddress is
    /// still null. HttpClient refuses changes to those properties after its first request, so a
    /// client that has already sent requests without a base address would throw there.
    /// </summary>
    private readonly HttpClient httpClient;
    /// <summary>
    /// Value is read inside PrepareClient on every call, not in the constructor, so a missing base
    /// address is reported at the first request rather than at construction.
    /// </summary>
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpCountryDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<CountryRow>> ListAsync(bool onlyActive = false, CancellationToken cancellationToken = default)
    {
        // Disposing this source when the method ends also stops its timer. The same token covers
        // both the request and the body read below, so a slow body counts against the same
        // deadline.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // The bool is interpolated with its default ToString, so onlyActive true requests
        // /api/countries?onlyActive=True and false requests onlyActive=False. The relative path is
        // joined to the BaseAddress set in PrepareClient.
        using var response = await httpClient.GetAsync($"/api/countries?onlyActive={onlyActive}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // A JSON null body is treated as an empty list rather than an error.
        var rows = await response.Content.ReadFromJsonAsync<List<CountryResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                   ?? new List<CountryResponse>();
        // The method group ToRow resolves to the CountryResponse overload from the element type.
        // ToList builds a new list of CountryRow, so an empty JSON array gives an empty result.
        return rows.Select(ToRow).ToList();
    }

    /// <summary>
    /// Sends the ISO codes and name together with the acting administrator's id. It returns the row
    /// the server sends back, so the new CountryId comes from the server and not from the request.
    /// </summary>
    public async Task<CountryRow> CreateAsync(CountryEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new CountryRequestBody(request.Iso2Code, request.Iso3Code, request.Name, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync("/api/countries", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var row = await response.Content.ReadFromJsonAsync<CountryResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // A body that is the JSON literal null yields null here and is reported as
        // InvalidOperationException, the same exception type as a failed status.
        return row is null
            ? throw new InvalidOperationException("Sunucu ülke oluşturma yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    /// <summary>
    /// Uses the same body shape as CreateAsync, with the target id in the route. The returned row
    /// holds the server's stored values, including ProvinceCount.
    /// </summary>
    public async Task<CountryRow> UpdateAsync(Guid countryId, CountryEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new CountryRequestBody(request.Iso2Code, request.Iso3Code, request.Name, changedByPlatformUserId);
        using var response = await httpClient.PutAsJsonAsync($"/api/countries/{countryId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var row = await response.Content.ReadFromJsonAsync<CountryResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return row is null
            ? throw new InvalidOperationException("Sunucu ülke güncelleme yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    /// <summary>
    /// Status and delete routes differ between the three levels only in their path, so they all go
    /// through PostStatusAsync and SendDeleteAsync.
    /// </summary>
    public Task ChangeStatusAsync(Guid countryId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        PostStatusAsync($"/api/countries/{countryId}/status", isActive, changedByPlatformUserId, cancellationToken);

    public Task DeleteAsync(Guid countryId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        SendDeleteAsync($"/api/countries/{countryId}", changedByPlatformUserId, cancellationToken);

    /// <summary>
    /// Provinces are listed and created under their country's route, while update, status and
    /// delete address a province directly by its own id under /api/provinces.
    /// </summary>
    public async Task<IReadOnlyList<ProvinceRow>> ListProvincesAsync(Guid countryId, bool onlyActive = false, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync($"/api/countries/{countryId}/provinces?onlyActive={onlyActive}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var rows = await response.Content.ReadFromJsonAsync<List<ProvinceResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                   ?? new List<ProvinceResponse>();
        return rows.Select(ToRow).ToList();
    }

    public async Task<ProvinceRow> CreateProvinceAsync(Guid countryId, ProvinceEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Only the name, the optional code and the acting administrator are sent, and the country
        // comes from the route. UpdateProvinceAsync sends the same body, with no country id in it.
        var body = new ProvinceRequestBody(request.Name, request.Code, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/countries/{countryId}/provinces", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var row = await response.Content.ReadFromJsonAsync<ProvinceResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return row is null
            ? throw new InvalidOperationException("Sunucu şehir/il oluşturma yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    public async Task<ProvinceRow> UpdateProvinceAsync(Guid provinceId, ProvinceEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new ProvinceRequestBody(request.Name, request.Code, changedByPlatformUserId);
        using var response = await httpClient.PutAsJsonAsync($"/api/provinces/{provinceId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var row = await response.Content.ReadFromJsonAsync<ProvinceResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return row is null
            ? throw new InvalidOperationException("Sunucu şehir/il güncelleme yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    public Task ChangeProvinceStatusAsync(Guid provinceId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        PostStatusAsync($"/api/provinces/{provinceId}/status", isActive, changedByPlatformUserId, cancellationToken);

    public Task DeleteProvinceAsync(Guid provinceId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        SendDeleteAsync($"/api/provinces/{provinceId}", changedByPlatformUserId, cancellationToken);

    /// <summary>
    /// Districts follow the same nesting one level down: they are listed and created under
    /// /api/provinces/{provinceId}/districts and then edited under /api/districts/{id}.
    /// </summary>
    public async Task<IReadOnlyList<DistrictRow>> ListDistrictsAsync(Guid provinceId, bool onlyActive = false, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync($"/api/provinces/{provinceId}/districts?onlyActive={onlyActive}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var rows = await response.Content.ReadFromJsonAsync<List<DistrictResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                   ?? new List<DistrictResponse>();
        return rows.Select(ToRow).ToList();
    }

    public async Task<DistrictRow> CreateDistrictAsync(Guid provinceId, DistrictEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // A district carries only a name and the acting administrator; unlike a province, it has
        // no code field.
        var body = new DistrictRequestBody(request.Name, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync($"/api/provinces/{provinceId}/districts", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var row = await response.Content.ReadFromJsonAsync<DistrictResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return row is null
            ? throw new InvalidOperationException("Sunucu ilçe oluşturma yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    public async Task<DistrictRow> UpdateDistrictAsync(Guid districtId, DistrictEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new DistrictRequestBody(request.Name, changedByPlatformUserId);
        using var response = await httpClient.PutAsJsonAsync($"/api/districts/{districtId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var row = await response.Content.ReadFromJsonAsync<DistrictResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return row is null
            ? throw new InvalidOperationException("Sunucu ilçe güncelleme yanıtında beklenen gövdeyi döndürmedi.")
            : ToRow(row);
    }

    public Task ChangeDistrictStatusAsync(Guid districtId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        PostStatusAsync($"/api/districts/{districtId}/status", isActive, changedByPlatformUserId, cancellationToken);

    public Task DeleteDistrictAsync(Guid districtId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default) =>
        SendDeleteAsync($"/api/districts/{districtId}", changedByPlatformUserId, cancellationToken);

    /// <summary>
    /// Runs under <see cref="GeographySyncTimeout"/>, not the configured per-call timeout; the
    /// caller's token still cancels it.
    /// </summary>
    public async Task<GeographySyncResult> SyncGeographyAsync(Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        // The 10-minute limit replaces TimeoutSeconds entirely. With TimeoutSeconds set to 30,
        // every other call here stops after 30 seconds, while this one may run for 600.
        using var timeoutCancellation = PrepareClient(cancellationToken, GeographySyncTimeout);
        var body = new SyncGeographyRequestBody(changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync("/api/countries/sync-geography", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        // Parsed straight into the shared GeographySyncResult type with no ToRow mapping; a JSON
        // null body throws.
        var result = await response.Content.ReadFromJsonAsync<GeographySyncResult>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        return result ?? throw new InvalidOperationException("Sunucu coğrafya senkronizasyonu yanıtında beklenen gövdeyi döndürmedi.");
    }

    /// <summary>
    /// Shared by the three status routes; no response body is read.
    /// </summary>
    private async Task PostStatusAsync(string requestUri, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // Only the new flag and the acting administrator are sent, because the id is already in
        // requestUri.
        var body = new ChangeStatusRequestBody(isActive, changedByPlatformUserId);
        using var response = await httpClient.PostAsJsonAsync(requestUri, body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// DELETE carries no body, so the acting administrator travels in the query string.
    /// </summary>
    private async Task SendDeleteAsync(string requestUri, Guid changedByPlatformUserId, CancellationToken cancellationToken)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // The Guid is written in its default hyphenated form, so deleting a country requests
        // /api/countries/{countryId}?changedByPlatformUserId= followed by that id. requestUri must
        // not carry a query string of its own, or a second question mark would be appended.
        using var response = await httpClient.DeleteAsync($"{requestUri}?changedByPlatformUserId={changedByPlatformUserId}", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    /// <summary>
    /// Returns a source the caller must dispose. Without a timeout the configured TimeoutSeconds
    /// applies, falling back to 30 seconds when it is zero or below.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken, TimeSpan? timeout = null)
    {
        // Checked before the HttpClient is touched or a source is created, so a missing address
        // throws without leaving anything to dispose.
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");

        // The shared HttpClient is configured only on first use. Its own timeout is made infinite
        // so that the per-call linked token is the only deadline that applies.
        if (httpClient.BaseAddress is null)
        {
            // These run only while BaseAddress is still null. A client that arrives with a base
            // address already set keeps its own Timeout, and that timeout then applies alongside
            // the per-call token.
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // Linking keeps the caller's token in effect: cancelling it stops the request at once, and
        // CancelAfter adds the deadline. For example, TimeoutSeconds 0 or -5 gives 30 seconds, 120
        // gives 120 seconds, and the sync passes 10 minutes, ignoring TimeoutSeconds.
        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutCancellation.CancelAfter(timeout ?? TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    /// <summary>
    /// Passes the same JsonOptions to PlatformApiErrorReader. The string it returns becomes the
    /// InvalidOperationException message in every caller.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Guids become their hyphenated string form for the UI rows. Iso3Code may stay null, and
    /// ProvinceCount is copied as the server reports it.
    /// </summary>
    private static CountryRow ToRow(CountryResponse c) => new()
    {
        CountryId = c.Id.ToString(),
        Iso2Code = c.Iso2Code,
        Iso3Code = c.Iso3Code,
        Name = c.Name,
        IsActive = c.IsActive,
        ProvinceCount = c.ProvinceCount
    };

    /// <summary>
    /// Carries the parent CountryId as a string alongside the province's own id; Code may be null.
    /// </summary>
    private static ProvinceRow ToRow(ProvinceResponse p) => new()
    {
        ProvinceId = p.Id.ToString(),
        CountryId = p.CountryId.ToString(),
        Code = p.Code,
        Name = p.Name,
        IsActive = p.IsActive,
        DistrictCount = p.DistrictCount
    };

    /// <summary>
    /// District rows carry their parent ProvinceId and no child count.
    /// </summary>
    private static DistrictRow ToRow(DistrictResponse d) => new()
    {
        DistrictId = d.Id.ToString(),
        ProvinceId = d.ProvinceId.ToString(),
        Name = d.Name,
        IsActive = d.IsActive
    };

    /// <summary>
    /// Response records are bound through their constructors, with names matched case-insensitively
    /// under the Web defaults. Fields missing from the JSON take their type's default, such as
    /// Guid.Empty or 0.
    /// </summary>
    private sealed record CountryResponse(Guid Id, string Iso2Code, string? Iso3Code, string Name, bool IsActive, int ProvinceCount);

    private sealed record ProvinceResponse(Guid Id, Guid CountryId, string? Code, string Name, bool IsActive, int DistrictCount);

    private sealed record DistrictResponse(Guid Id, Guid ProvinceId, string Name, bool IsActive);

    /// <summary>
    /// Request bodies are serialised as camelCase JSON objects, so CountryRequestBody goes out with
    /// iso2Code, iso3Code, name and changedByPlatformUserId. A null Iso3Code is written as JSON
    /// null.
    /// </summary>
    private sealed record CountryRequestBody(string Iso2Code, string? Iso3Code, string Name, Guid ChangedByPlatformUserId);

    private sealed record ProvinceRequestBody(string Name, string? Code, Guid ChangedByPlatformUserId);

    private sealed record DistrictRequestBody(string Name, Guid ChangedByPlatformUserId);

    private sealed record ChangeStatusRequestBody(bool IsActive, Guid ChangedByPlatformUserId);

    /// <summary>
    /// The sync body carries only the acting administrator.
    /// </summary>
    private sealed record SyncGeographyRequestBody(Guid ChangedByPlatformUserId);
}
