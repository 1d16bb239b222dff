using Calritix.Backup.Application.Backup;
using Calritix.Backup.Shared.Configuration;

namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// Yedek bitişi, ayar değişikliği ve veritabanı listesi değişikliği bildirimlerini
/// yöneticiye gönderir.
/// </summary>
/// <remarks>Best-effort: implementasyon kendi içindeki tüm gönderme hatalarını yutmalı —
/// bildirim gönderilemezse yedek iş kaydı da etkilenmemeli.</remarks>
public interface IBackupNotificationService
{
    /// <summary>Bir yedek çalıştırmasının tamamlandığını bildirir.</summary>
    Task NotifyBackupCompletedAsync(BackupConfiguration configuration, BackupRunResult result,
        CancellationToken cancellationToken = default);

    /// <summary>İş/varsayılan tanımı eklendi/güncellendi/silindi bildirimi.
    /// <paramref name="notice"/> işlemi ve değişen alanları (varsa eski→yeni) taşır.</summary>
    Task NotifyConfigurationChangedAsync(BackupConfiguration configuration, ConfigurationChangeNotice notice,
        CancellationToken cancellationToken = default);

    /// <summary>Bir kaynakta yeni veritabanları eklendiği veya yedeklenen veritabanlarından bazılarının
    /// bulunamadığı tespit edildiğinde bildirim gönderir.</summary>
    Task NotifyDatabaseListChangedAsync(BackupConfiguration configuration, string sourceName,
        IReadOnlyList<string> newDatabaseNames, IReadOnlyList<string> missingDatabaseNames,
        IReadOnlyList<string> affectedJobNames, CancellationToken cancellationToken = default);
}
