/*
 * Declares storage for currencies, with an optional active-only listing, a lookup by currency
 * code, and deletion of a loaded currency.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Currencies;

public interface ICurrencyRepository : IRepository<Currency, CurrencyId>
{
    Task<IReadOnlyCollection<Currency>> ListAsync(
        bool onlyActive = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null when no currency has the given code.
    /// </summary>
    Task<Currency?> FindByCodeAsync(string code, CancellationToken cancellationToken = default);

    Task DeleteAsync(Currency currency, CancellationToken cancellationToken = default);
}
