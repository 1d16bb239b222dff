/*
 * Stores a currency's rate against TRY as of a point in time, tagged with its source. Create and
 * UpdateRate share the rule that the rate must be strictly positive. Only the rate can change
 * after creation.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Currencies;

public sealed class CurrencyExchangeRate : Entity<CurrencyExchangeRateId>
{
    private CurrencyExchangeRate(CurrencyExchangeRateId id, CurrencyId currencyId, decimal rateToTry,
        CurrencyRateSource source, DateTimeOffset asOfUtc, DateTimeOffset createdAtUtc) : base(id)
    {
        CurrencyId = currencyId;
        RateToTry = rateToTry;
        Source = source;
        AsOfUtc = asOfUtc;
        CreatedAtUtc = createdAtUtc;
    }

    public CurrencyId CurrencyId { get; }

    /// <summary>Her zaman TRY üzerinden ifade edilir (1 birim = <see cref="RateToTry"/> TRY).</summary>
    public decimal RateToTry { get; private set; }

    public CurrencyRateSource Source { get; }
    public DateTimeOffset AsOfUtc { get; }
    public DateTimeOffset CreatedAtUtc { get; }

    public static CurrencyExchangeRate Create(CurrencyId currencyId, decimal rateToTry, CurrencyRateSource source,
        DateTimeOffset asOfUtc, DateTimeOffset createdAtUtc)
    {
        // Zero and negative rates throw. For example, a rate of 32.5 means one unit of the
        // currency equals 32.5 TRY.
        if (rateToTry <= 0)
        {
            throw new DomainException("Kur pozitif bir değer olmalı.");
        }

        return new CurrencyExchangeRate(CurrencyExchangeRateId.New(), currencyId, rateToTry, source, asOfUtc, createdAtUtc);
    }

    /// <summary>
    /// Source and AsOfUtc stay as created, so a corrected rate keeps its original timestamp.
    /// </summary>
    public void UpdateRate(decimal newRateToTry)
    {
        if (newRateToTry <= 0)
        {
            throw new DomainException("Kur pozitif bir değer olmalı.");
        }

        RateToTry = newRateToTry;
    }
}
