/*
 * Defines a currency with a three-character uppercase code, a display name, a symbol, a rate
 * source and an active flag. Register validates and normalizes the inputs and creates the currency
 * as active. Afterwards, name, symbol and rate source change only through UpdateDefinition, and
 * the active flag only through SetActive. No method here changes the code.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Currencies;

public sealed class Currency : Entity<CurrencyId>
{
    private Currency(CurrencyId id, string code, string name, string symbol,
        CurrencyRateSource rateSource, bool isActive, DateTimeOffset createdAtUtc) : base(id)
    {
        Code = code;
        Name = name;
        Symbol = symbol;
        RateSource = rateSource;
        IsActive = isActive;
        CreatedAtUtc = createdAtUtc;
    }

    public string Code { get; private set; }
    public string Name { get; private set; }
    public string Symbol { get; private set; }
    public CurrencyRateSource RateSource { get; private set; }
    public bool IsActive { get; private set; }
    public DateTimeOffset CreatedAtUtc { get; }

    public static Currency Register(string code, string name, string symbol,
        CurrencyRateSource rateSource, DateTimeOffset createdAtUtc)
    {
        return new Currency(
            CurrencyId.New(),
            NormalizeCode(code),
            Guard.NotEmpty(name, nameof(name)),
            Guard.NotEmpty(symbol, nameof(symbol)),
            rateSource,
            true,
            createdAtUtc);
    }

    public void UpdateDefinition(string name, string symbol, CurrencyRateSource rateSource)
    {
        // Both values are validated before either is assigned, so a failing symbol also leaves the
        // name unchanged.
        var validName = Guard.NotEmpty(name, nameof(name));
        var validSymbol = Guard.NotEmpty(symbol, nameof(symbol));
        Name = validName;
        Symbol = validSymbol;
        RateSource = rateSource;
    }

    public void SetActive(bool isActive) => IsActive = isActive;

    private static string NormalizeCode(string code)
    {
        // Trimming happens before uppercasing and the length check: ' usd ' becomes 'USD' and
        // passes, while 'US' throws.
        var value = Guard.NotEmpty(code, nameof(code)).ToUpperInvariant();
        if (value.Length != 3)
        {
            throw new DomainException("Döviz kodu tam olarak 3 harf olmalı (ISO 4217, örn. USD, EUR, TRY).");
        }

        return value;
    }
}
