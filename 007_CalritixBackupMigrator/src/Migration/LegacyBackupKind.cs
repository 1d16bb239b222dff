namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// Eski araçtaki müşterinin yedekleme türü. Katalog dosyasına ad olarak yazılır; yeni bir ızgara
/// satırı varsayılan değeri (<see cref="CloudOnly"/>) alır.
/// </summary>
public enum LegacyBackupKind
{
    /// <summary>Yalnız buluta yedekleme ("Sadece Bulut").</summary>
    CloudOnly = 0,

    /// <summary>Bulut ve yerel (Belgelerim) kopya ("Bulut + Lokal").</summary>
    CloudAndLocal = 1,
}
