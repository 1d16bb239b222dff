namespace Calritix.Backup.Platform.Ui.Settings;

/// <summary>TCMB döviz bülteninden hangi kur tipinin alınacağı.</summary>
public enum TcmbRateType
{
    /// <summary>
    /// The default enum value is 0, so an unset value means ForexSelling.
    /// </summary>
    ForexSelling = 0,
    BanknoteSelling = 1,
}
