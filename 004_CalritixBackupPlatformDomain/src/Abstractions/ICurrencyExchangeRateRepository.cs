/*
 * Declares storage for currency exchange rates, with a listing filtered by currency and time range
 * and a map holding the latest rate per currency.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Currencies;

public interface ICurrencyExchangeRateRepository : IRepository<CurrencyExchangeRate, CurrencyExchangeRateId>
{
    /// <summary>
    /// Each filter left null is not applied, so calling it with no arguments asks for all rates.
    /// </summary>
    Task<IReadOnlyCollection<CurrencyExchangeRate>> ListAsync(
        CurrencyId? currencyId = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Keyed by currency, so each currency appears at most once in the result.
    /// </summary>
    Task<IReadOnlyDictionary<CurrencyId, CurrencyExchangeRate>> GetLatestByCurrencyAsync(
        CancellationToken cancellationToken = default);

    Task DeleteAsync(CurrencyExchangeRate exchangeRate, CancellationToken cancellationToken = default);
}
