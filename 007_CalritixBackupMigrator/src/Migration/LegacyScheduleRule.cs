/*
 * Turns a legacy day filter and time of day into a seconds-first cron expression and a readable
 * job-name suffix.
 */
namespace Calritix.Backup.Migrator.Migration;

public sealed record LegacyScheduleRule(LegacyScheduleDayFilter DayFilter, TimeOnly Time)
{
    /// <summary>
    /// For example, Weekday at 09:05 gives "0 5 9 ? * MON-FRI"; day-of-month becomes ? whenever a
    /// day-of-week list is set.
    /// </summary>
    public string BuildCronExpression() => DayFilter switch
    {
        LegacyScheduleDayFilter.Daily => $"0 {Time.Minute} {Time.Hour} * * ?",
        LegacyScheduleDayFilter.Weekday => $"0 {Time.Minute} {Time.Hour} ? * MON-FRI",
        LegacyScheduleDayFilter.Weekend => $"0 {Time.Minute} {Time.Hour} ? * SAT,SUN",
        _ => throw new InvalidOperationException($"Bilinmeyen gun filtresi: {DayFilter}"),
    };

    /// <summary>
    /// Unknown filters fall back to the enum name here instead of throwing, unlike
    /// BuildCronExpression.
    /// </summary>
    public string BuildJobNameSuffix() => $"{DayFilter switch
    {
        LegacyScheduleDayFilter.Daily => "Her Gun",
        LegacyScheduleDayFilter.Weekday => "Hafta Ici",
        LegacyScheduleDayFilter.Weekend => "Hafta Sonu",
        _ => DayFilter.ToString(),
    }} {Time:HH\\:mm}";
}
