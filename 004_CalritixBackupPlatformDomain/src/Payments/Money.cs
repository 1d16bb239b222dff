/*
 * Holds a non-negative amount in a three-letter currency code, checked once in the constructor and
 * immutable afterwards.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Payments;

public readonly record struct Money
{
    public Money(decimal amount, string currency)
    {
        if (amount < 0m)
        {
            throw new DomainException("Amount cannot be negative.");
        }

        // Length is measured after trimming, so " usd " passes and is stored as "USD".
        if (string.IsNullOrWhiteSpace(currency) || currency.Trim().Length != 3)
        {
            throw new DomainException("Currency must be a 3-letter ISO code (e.g. TRY, USD).");
        }

        Amount = amount;
        Currency = currency.Trim().ToUpperInvariant();
    }

    public decimal Amount { get; }

    public string Currency { get; }

    /// <summary>
    /// Always shows two decimals, so 12.5 prints as "12.50 USD".
    /// </summary>
    public override string ToString() => $"{Amount:0.00} {Currency}";
}
