/*
 * Guid key for currencies; ToString prints just the Guid.
 */
namespace Calritix.Backup.Platform.Domain.Currencies;

public readonly record struct CurrencyId(Guid Value)
{
    public static CurrencyId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}
