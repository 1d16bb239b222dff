namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// Tek bir dosyanın taşıma sonucu; <see cref="LegacyBackupMigrationService.CopyObjectsAsync"/> her dosya
/// için ilerleme bildiriminde verir.
/// </summary>
public enum LegacyMigrationItemOutcome
{
    /// <summary>İndirilip hedefe yüklendi.</summary>
    Copied = 0,

    /// <summary>Sunucu tarafında (indirme/yükleme olmadan) kopyalandı.</summary>
    ServerSideCopied = 1,

    /// <summary>Hedefte aynı anahtar zaten vardı.</summary>
    Skipped = 2,

    /// <summary>Kopyalanamadı.</summary>
    Failed = 3,
}
