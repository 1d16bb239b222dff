namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// Eski zamanlama metnindeki gün seçimi; <see cref="LegacyScheduleRule"/> bundan cron gün alanlarını üretir.
/// </summary>
public enum LegacyScheduleDayFilter
{
    /// <summary>Her gün ("Her Gun").</summary>
    Daily = 0,

    /// <summary>Pazartesi–Cuma ("Hafta Ici").</summary>
    Weekday = 1,

    /// <summary>Cumartesi ve Pazar ("Hafta Sonu").</summary>
    Weekend = 2,
}
