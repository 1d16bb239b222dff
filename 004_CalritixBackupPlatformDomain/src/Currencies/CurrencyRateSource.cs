namespace Calritix.Backup.Platform.Domain.Currencies;

/// <summary>
/// kur girişinin kaynağı
/// </summary>
public enum CurrencyRateSource
{
    /// <summary>kullanıcı girdi</summary>
    Manual = 0,

    /// <summary>resmi kaynak (TCMB) tarafından otomatik çekildi</summary>
    Automatic = 1,

    /// <summary>
    /// A third source besides manual and TCMB entries.
    /// </summary>
    Foreks = 2
}
