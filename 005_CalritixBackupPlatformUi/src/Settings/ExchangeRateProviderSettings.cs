/*
 * Immutable, init-only settings record for exchange-rate sync sources; when no values are
 * supplied, only TCMB sync is switched on.
 */
namespace Calritix.Backup.Platform.Ui.Settings;

public sealed record ExchangeRateProviderSettings
{
    public bool EnableTcmbSync { get; init; } = true;

    public bool EnableForeksSync { get; init; }

    public string ForeksUsername { get; init; } = string.Empty;

    public string ForeksPassword { get; init; } = string.Empty;

    public string TcmbApiUrl { get; init; } = string.Empty;

    public string ForeksApiUrl { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to the forex selling rate when unset.
    /// </summary>
    public TcmbRateType TcmbRateType { get; init; } = TcmbRateType.ForexSelling;
}
