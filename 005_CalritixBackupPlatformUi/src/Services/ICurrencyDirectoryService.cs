/*
 * Declares the contract for the currency list and its exchange rates. Currencies follow a list,
 * create, update, status and delete pattern. An exchange rate can be listed with optional filters,
 * created from an edit request, changed only in its rate, or deleted. SyncRatesAsync and
 * SeedDefaultsAsync fill data in bulk and return result objects instead of rows.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface ICurrencyDirectoryService
{
    Task<IReadOnlyList<CurrencyRow>> ListAsync(bool onlyActive = false, CancellationToken cancellationToken = default);

    Task<CurrencyRow> CreateAsync(CurrencyEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<CurrencyRow> UpdateAsync(Guid currencyId, CurrencyEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task ChangeStatusAsync(Guid currencyId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid currencyId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every filter is optional: a null currencyId, fromUtc or toUtc leaves that filter unset, and
    /// take defaults to 500 rows requested.
    /// </summary>
    Task<IReadOnlyList<CurrencyExchangeRateRow>> ListExchangeRatesAsync(
        Guid? currencyId = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        int take = 500,
        CancellationToken cancellationToken = default);

    Task<CurrencyExchangeRateRow> CreateExchangeRateAsync(CurrencyExchangeRateEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// An update passes only a new rateToTry, so the currency and dates of an existing rate cannot
    /// be changed through this call.
    /// </summary>
    Task<CurrencyExchangeRateRow> UpdateExchangeRateAsync(Guid exchangeRateId, decimal rateToTry, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task DeleteExchangeRateAsync(Guid exchangeRateId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// asOfDate is optional, and a caller may pass null instead of naming a date.
    /// </summary>
    Task<CurrencySyncResult> SyncRatesAsync(Guid changedByPlatformUserId, DateOnly? asOfDate = null, CancellationToken cancellationToken = default);

    Task<CurrencySeedResult> SeedDefaultsAsync(Guid changedByPlatformUserId, CancellationToken cancellationToken = default);
}
