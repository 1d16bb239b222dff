/*
 * Implements ICurrencyDirectoryService as a client of a platform REST API that manages currencies
 * and their exchange-rate entries, and can trigger a rate sync or a seed of default currencies.
 * Every public method follows the same path. PrepareClient checks the options, sets up the shared
 * HttpClient on first use and returns a linked token source that carries the per-call timeout. The
 * request is then sent with that token, and a non-success status becomes an
 * InvalidOperationException whose message comes from ReadErrorAsync. Otherwise the JSON body is
 * read into a private response record and mapped to a UI model. A missing
 * PlatformApiOptions.BaseAddress makes every call throw before anything is sent.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpCurrencyDirectoryService : ICurrencyDirectoryService
{
    /// <summary>
    /// Shared by all calls; PrepareClient may write its BaseAddress and Timeout, but only while
    /// BaseAddress is still null.
    /// </summary>
    private readonly HttpClient httpClient;
    /// <summary>
    /// Read through .Value inside PrepareClient on every call, not captured once in the
    /// constructor.
    /// </summary>
    private readonly IOptions<PlatformApiOptions> optionsAccessor;
    /// <summary>
    /// Web defaults give camelCase names on write and case-insensitive matching on read; the same
    /// instance serializes request bodies, reads responses and is passed to the error reader.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public HttpCurrencyDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    /// <summary>
    /// The bool is interpolated with its default ToString, so the query reads onlyActive=True or
    /// onlyActive=False.
    /// </summary>
    public async Task<IReadOnlyList<CurrencyRow>> ListAsync(bool onlyActive = false, CancellationToken cancellationToken = default)
    {
        // Disposed at the end of the method, so the timeout covers both sending the request and
        // reading the response body.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync(
            $"/api/currencies?onlyActive={onlyActive}",
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            // Every failing status code raises the same exception type, so callers can only tell
            // failures apart by the message text.
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // A literal JSON null body yields an empty list here, while the single-item methods below
        // throw instead.
        var rows = await response.Content.ReadFromJsonAsync<List<CurrencyResponse>>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false) ?? new List<CurrencyResponse>();

        return rows.Select(ToRow).ToList();
    }

    /// <summary>
    /// Sends the code along with the editable fields and the acting user id; a success response
    /// without a body is treated as an error.
    /// </summary>
    public async Task<CurrencyRow> CreateAsync(CurrencyEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
            "/api/currencies",
            new CreateCurrencyRequestBody(request.Code, request.Name, request.Symbol, request.RateSource, changedByPlatformUserId),
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var created = await response.Content.ReadFromJsonAsync<CurrencyResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu döviz oluşturma yanıtında beklenen gövdeyi döndürmedi.");

        return ToRow(created);
    }

    /// <summary>
    /// The update body has no Code, so a currency's code cannot be changed through this call; the
    /// Guid goes into the path in its default hyphenated form.
    /// </summary>
    public async Task<CurrencyRow> UpdateAsync(Guid currencyId, CurrencyEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PutAsJsonAsync(
            $"/api/currencies/{currencyId}",
            new UpdateCurrencyRequestBody(request.Name, request.Symbol, request.RateSource, changedByPlatformUserId),
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var updated = await response.Content.ReadFromJsonAsync<CurrencyResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu döviz güncelleme yanıtında beklenen gövdeyi döndürmedi.");

        return ToRow(updated);
    }

    /// <summary>
    /// Nothing is read from a successful response; the status code alone decides between success
    /// and exception.
    /// </summary>
    public async Task ChangeStatusAsync(Guid currencyId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
            $"/api/currencies/{currencyId}/status",
            new ChangeCurrencyStatusRequestBody(isActive, changedByPlatformUserId),
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// The acting user id travels in the query string because this DELETE sends no body.
    /// </summary>
    public async Task DeleteAsync(Guid currencyId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.DeleteAsync(
            $"/api/currencies/{currencyId}?changedByPlatformUserId={changedByPlatformUserId}",
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Builds the query step by step: take is always sent, and each filter is appended only when it
    /// has a value. With only currencyId given and take left at 500, the path becomes
    /// /api/currency-exchange-rates?take=500&amp;currencyId={guid}.
    /// </summary>
    public async Task<IReadOnlyList<CurrencyExchangeRateRow>> ListExchangeRatesAsync(
        Guid? currencyId = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        int take = 500,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        // take is not checked here, so zero or negative values go to the server unchanged.
        var path = $"/api/currency-exchange-rates?take={take}";

        if (currencyId.HasValue)
        {
            path += $"&currencyId={currencyId.Value}";
        }

        if (fromUtc.HasValue)
        {
            // The "o" format contains ':' and may contain a '+' offset, and an unescaped '+' in a
            // query string is read as a space; escaping keeps the timestamp intact.
            path += "&from=" + Uri.EscapeDataString(fromUtc.Value.ToString("o"));
        }

        if (toUtc.HasValue)
        {
            path += "&to=" + Uri.EscapeDataString(toUtc.Value.ToString("o"));
        }

        using var response = await httpClient.GetAsync(path, timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var rows = await response.Content.ReadFromJsonAsync<List<CurrencyExchangeRateResponse>>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false) ?? new List<CurrencyExchangeRateResponse>();

        return rows.Select(ToRow).ToList();
    }

    /// <summary>
    /// The body records the rate, its as-of time and its source against the chosen currency,
    /// together with the acting user.
    /// </summary>
    public async Task<CurrencyExchangeRateRow> CreateExchangeRateAsync(CurrencyExchangeRateEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
            "/api/currency-exchange-rates",
            new CreateCurrencyExchangeRateRequestBody(request.CurrencyId, request.RateToTry, request.AsOfUtc, changedByPlatformUserId, request.Source),
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var created = await response.Content.ReadFromJsonAsync<CurrencyExchangeRateResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu kur girişi yanıtında beklenen gövdeyi döndürmedi.");

        return ToRow(created);
    }

    /// <summary>
    /// Only the rate value is sent, so the currency, as-of time and source of an existing entry
    /// stay as they are.
    /// </summary>
    public async Task<CurrencyExchangeRateRow> UpdateExchangeRateAsync(Guid exchangeRateId, decimal rateToTry, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PutAsJsonAsync(
            $"/api/currency-exchange-rates/{exchangeRateId}",
            new UpdateCurrencyExchangeRateRequestBody(rateToTry, changedByPlatformUserId),
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var updated = await response.Content.ReadFromJsonAsync<CurrencyExchangeRateResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu kur düzeltme yanıtında beklenen gövdeyi döndürmedi.");

        return ToRow(updated);
    }

    public async Task DeleteExchangeRateAsync(Guid exchangeRateId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.DeleteAsync(
            $"/api/currency-exchange-rates/{exchangeRateId}?changedByPlatformUserId={changedByPlatformUserId}",
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// asOfDate is optional and is passed through as-is, including null.
    /// </summary>
    public async Task<CurrencySyncResult> SyncRatesAsync(
        Guid changedByPlatformUserId,
        DateOnly? asOfDate = null,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
            "/api/currencies/sync",
            new SyncCurrencyRatesRequestBody(changedByPlatformUserId, asOfDate),
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // This and the seed result below use an explicit null check rather than the ?? throw
        // pattern, with the same effect.
        var sync = await response.Content.ReadFromJsonAsync<CurrencySyncResultResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (sync is null)
        {
            throw new InvalidOperationException("Sunucu senkronizasyon yanıtında beklenen gövdeyi döndürmedi.");
        }

        // The spread copies the unmatched codes into a new collection, so the returned result does
        // not share the deserialized one.
        return new CurrencySyncResult
        {
            UpdatedCount = sync.UpdatedCount,
            UnmatchedAutomaticCodes = [.. sync.UnmatchedAutomaticCodes],
        };
    }

    /// <summary>
    /// Returns how many defaults were added and which codes were skipped because they already
    /// existed, copied like the sync result.
    /// </summary>
    public async Task<CurrencySeedResult> SeedDefaultsAsync(Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.PostAsJsonAsync(
            "/api/currencies/seed-defaults",
            new SeedCurrencyDefaultsRequestBody(changedByPlatformUserId),
            JsonOptions,
            timeoutCancellation.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var seed = await response.Content.ReadFromJsonAsync<CurrencySeedResultResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (seed is null)
        {
            throw new InvalidOperationException("Sunucu varsayılan döviz seed yanıtında beklenen gövdeyi döndürmedi.");
        }

        return new CurrencySeedResult
        {
            AddedCount = seed.AddedCount,
            SkippedExistingCodes = [.. seed.SkippedExistingCodes],
        };
    }

    /// <summary>
    /// The options are checked on every call, even when the client already has an address, so
    /// missing configuration always fails before a request is sent.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // HttpClient does not allow BaseAddress or Timeout to change once it has sent a request,
        // so they are set only while still unset. If the injected client already had an address,
        // its own Timeout is left in place and applies alongside the token below.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            // Turning off the client's built-in timeout leaves the linked token as the only time
            // limit on a client that this method configured.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        // Non-positive values fall back to 30 seconds: TimeoutSeconds 0 gives 30 s, 45 gives 45 s.
        var seconds = options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30;
        // Linked so that either caller cancellation or the timer cancels the call; the caller owns
        // the source and must dispose it, which each public method does with using.
        var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        linkedCancellation.CancelAfter(TimeSpan.FromSeconds(seconds));

        return linkedCancellation;
    }

    /// <summary>
    /// Delegates to the shared PlatformApiErrorReader and passes the same JsonOptions used for
    /// successful bodies.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        return PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);
    }

    /// <summary>
    /// Turns the Guid id into a string for the UI model, and keeps the latest rate and its time
    /// null when the server sends none.
    /// </summary>
    private static CurrencyRow ToRow(CurrencyResponse r)
    {
        return new CurrencyRow
        {
            CurrencyId = r.Id.ToString(),
            Code = r.Code,
            Name = r.Name,
            Symbol = r.Symbol,
            LatestRateToTry = r.LatestRateToTry,
            RateSource = r.RateSource,
            LatestRateAsOfUtc = r.LatestRateAsOfUtc,
            IsActive = r.IsActive,
        };
    }

    /// <summary>
    /// Overload chosen by the element type in each Select(ToRow) call; both ids become strings.
    /// </summary>
    private static CurrencyExchangeRateRow ToRow(CurrencyExchangeRateResponse r)
    {
        return new CurrencyExchangeRateRow
        {
            ExchangeRateId = r.Id.ToString(),
            CurrencyId = r.CurrencyId.ToString(),
            CurrencyCode = r.CurrencyCode,
            RateToTry = r.RateToTry,
            Source = r.Source,
            AsOfUtc = r.AsOfUtc,
            CreatedAtUtc = r.CreatedAtUtc,
        };
    }

    /// <summary>
    /// Private shapes of the server's JSON; their property names must match the server's camelCase
    /// fields, which the web defaults match case-insensitively.
    /// </summary>
    private sealed record CurrencyResponse(
        Guid Id,
        string Code,
        string Name,
        string Symbol,
        string RateSource,
        bool IsActive,
        decimal? LatestRateToTry,
        DateTimeOffset? LatestRateAsOfUtc);

    private sealed record CurrencyExchangeRateResponse(
        Guid Id,
        Guid CurrencyId,
        string CurrencyCode,
        decimal RateToTry,
        string Source,
        DateTimeOffset AsOfUtc,
        DateTimeOffset CreatedAtUtc);

    /// <summary>
    /// Request bodies are serialized with JsonOptions, so these property names go out in camelCase.
    /// </summary>
    private sealed record CreateCurrencyRequestBody(
        string Code,
        string Name,
        string Symbol,
        string RateSource,
        Guid ChangedByPlatformUserId);

    private sealed record UpdateCurrencyRequestBody(
        string Name,
        string Symbol,
        string RateSource,
        Guid ChangedByPlatformUserId);

    private sealed record ChangeCurrencyStatusRequestBody(
        bool IsActive,
        Guid ChangedByPlatformUserId);

    /// <summary>
    /// Source comes last here, but JSON properties are matched by name, so their order in this
    /// record does not matter.
    /// </summary>
    private sealed record CreateCurrencyExchangeRateRequestBody(
        Guid CurrencyId,
        decimal RateToTry,
        DateTimeOffset AsOfUtc,
        Guid ChangedByPlatformUserId,
        string Source);

    private sealed record UpdateCurrencyExchangeRateRequestBody(
        decimal RateToTry,
        Guid ChangedByPlatformUserId);

    /// <summary>
    /// AsOfDate defaults to null, so the record can be built with just the user id.
    /// </summary>
    private sealed record SyncCurrencyRatesRequestBody(
        Guid ChangedByPlatformUserId,
        DateOnly? AsOfDate = null);

    /// <summary>
    /// Response body of the sync endpoint, copied into CurrencySyncResult by SyncRatesAsync.
    /// </summary>
    private sealed record CurrencySyncResultResponse(
        int UpdatedCount,
        IReadOnlyCollection<string> UnmatchedAutomaticCodes);

    private sealed record SeedCurrencyDefaultsRequestBody(Guid ChangedByPlatformUserId);

    /// <summary>
    /// Response body of the seed endpoint, copied into CurrencySeedResult by SeedDefaultsAsync.
    /// </summary>
    private sealed record CurrencySeedResultResponse(
        int AddedCount,
        IReadOnlyCollection<string> SkippedExistingCodes);
}
