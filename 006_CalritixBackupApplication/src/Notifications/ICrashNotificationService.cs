namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// Host'un beklenmeyen çöküşünü veya gözlemlenmemiş arka plan hatasını e-posta ile bildirir.
/// </summary>
/// <remarks>Best-effort: implementasyon kendi içindeki tüm hataları yutmalı
/// — çağıran (host'un çöküş kaydı/çıkış yolu) hiçbir hata almamalı.</remarks>
public interface ICrashNotificationService
{
    /// <summary>Sürecin beklenmeyen istisnasının bilgisini e-posta ile yöneticinin (ve
    /// etkinleştirilmiş kullanıcı varsa onun) adresine gönderir — best-effort.</summary>
    Task NotifyCrashAsync(string hostName, Exception exception, CancellationToken cancellationToken = default);
}
