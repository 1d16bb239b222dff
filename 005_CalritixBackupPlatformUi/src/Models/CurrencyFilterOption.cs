/*
 * Currency filter choice: All is one shared instance with a null Currency, while For builds a new
 * option labelled by code.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CurrencyFilterOption
{
    public required string Label { get; init; }
    public CurrencyRow? Currency { get; init; }

    public static CurrencyFilterOption All { get; } = new CurrencyFilterOption
    {
        Label = "Tümü",
        Currency = null
    };

    public static CurrencyFilterOption For(CurrencyRow currency) => new()
    {
        Label = currency.Code,
        Currency = currency
    };
}
