/*
 * Fixed list of the three rate sources, pairing each Turkish label with the value stored, such as
 * "Automatic" for TCMB.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CurrencyRateSourceOption
{
    public required string Label { get; init; }
    public required string Value { get; init; }

    public static IReadOnlyList<CurrencyRateSourceOption> All { get; } =
    [
        new CurrencyRateSourceOption { Label = "Manuel", Value = "Manual" },
        new CurrencyRateSourceOption { Label = "TCMB", Value = "Automatic" },
        new CurrencyRateSourceOption { Label = "Foreks", Value = "Foreks" }
    ];
}
