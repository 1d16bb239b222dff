namespace Calritix.Backup.Platform.Domain.Currencies;

/// <summary>
/// kurun hangi tipinden türetilebilir (Bölüm 7.1e): yalnızca TCMB yayımladığı döviz satış (forex)
/// veya efektif/banknot satış (banknote) — alış kurları asla kullanılmaz
/// </summary>
public enum TcmbRateType
{
    /// <summary>
    /// Only selling rates appear here, so buying rates cannot be chosen.
    /// </summary>
    ForexSelling = 0,
    BanknoteSelling = 1
}
