namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// Eski aracın yerel kopya klasörü türü; <see cref="LegacyLocalPathBuilder"/> klasör adını bundan seçer.
/// </summary>
public enum LegacyLocalSourceCategory
{
    /// <summary>Veritabanı yedekleri ("Database" klasörü).</summary>
    Database = 0,

    /// <summary>Dosya yedekleri ("File" klasörü).</summary>
    File = 1,
}
