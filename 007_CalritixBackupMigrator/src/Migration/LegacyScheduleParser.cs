using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// Müşteri kataloğundaki serbest zamanlama metnini (<see cref="LegacyCustomerCatalogEntry.ScheduleText"/>)
/// <see cref="LegacyScheduleRule"/> listesine çevirir. Metin gün seçimleri ("Her Gun", "Hafta Ici",
/// "Hafta Sonu", "Pazartesi-Cuma", "Cumartesi-Pazar") ve saatlerden ("02:30", "23.00") oluşur; her saat
/// kendinden önceki son gün seçimine bağlanır, gün seçimi yoksa her gün sayılır. Örnek:
/// "Hafta ici 02:30 ve 14:00, Hafta sonu 12:00" üç kural verir.
/// </summary>
public static class LegacyScheduleParser
{
    /// <summary>
    /// Gün ifadeleri, Türkçe harfler katlanmış büyük harf metinde aranır; uzun ifadeler önce gelir.
    /// </summary>
    private static readonly (string Phrase, LegacyScheduleDayFilter Filter)[] DayPhrases =
    [
        ("PAZARTESI-CUMA", LegacyScheduleDayFilter.Weekday),
        ("CUMARTESI-PAZAR", LegacyScheduleDayFilter.Weekend),
        ("HAFTA ICI", LegacyScheduleDayFilter.Weekday),
        ("HAFTAICI", LegacyScheduleDayFilter.Weekday),
        ("HAFTA SONU", LegacyScheduleDayFilter.Weekend),
        ("HAFTASONU", LegacyScheduleDayFilter.Weekend),
        ("HER GUN", LegacyScheduleDayFilter.Daily),
        ("HERGUN", LegacyScheduleDayFilter.Daily),
        ("GUNLUK", LegacyScheduleDayFilter.Daily),
    ];

    private static readonly Regex TokenPattern = new(
        @"(?<time>\b(?<h>\d{1,2})[:.](?<m>\d{2})\b)|(?<day>" +
        string.Join("|", DayPhrases.Select(p => Regex.Escape(p.Phrase).Replace(@"\ ", @"\s+").Replace("-", @"\s*-\s*"))) + ")",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Metni kurallara çevirir; hiçbir zaman fırlatmaz. Boş veya çözülemeyen metin, geçersiz saat ve
    /// saati olmayan gün seçimi yalnız uyarı üretir. Aynı gün/saat çifti bir kez alınır.
    /// </summary>
    public static IReadOnlyList<LegacyScheduleRule> Parse(string? scheduleText, out IReadOnlyList<string> warnings)
    {
        var warningList = new List<string>();
        warnings = warningList;
        var rules = new List<LegacyScheduleRule>();

        if (string.IsNullOrWhiteSpace(scheduleText))
        {
            warningList.Add("Zamanlama metni bos - zamanlama kurali uretilemedi.");
            return rules;
        }

        var normalized = Fold(scheduleText);
        var currentFilter = LegacyScheduleDayFilter.Daily;
        string? pendingDayPhrase = null;

        foreach (Match match in TokenPattern.Matches(normalized))
        {
            if (match.Groups["day"].Success)
            {
                if (pendingDayPhrase is not null)
                {
                    warningList.Add($"'{pendingDayPhrase}' icin saat bulunamadi: '{scheduleText}'.");
                }

                var phrase = Regex.Replace(Regex.Replace(match.Groups["day"].Value, @"\s*-\s*", "-"), @"\s+", " ");
                currentFilter = DayPhrases.First(p => p.Phrase == phrase).Filter;
                pendingDayPhrase = phrase;
                continue;
            }

            pendingDayPhrase = null;
            var hour = int.Parse(match.Groups["h"].Value, CultureInfo.InvariantCulture);
            var minute = int.Parse(match.Groups["m"].Value, CultureInfo.InvariantCulture);
            if (hour > 23 || minute > 59)
            {
                warningList.Add($"Gecersiz saat '{match.Groups["time"].Value}' atlandi: '{scheduleText}'.");
                continue;
            }

            var rule = new LegacyScheduleRule(currentFilter, new TimeOnly(hour, minute));
            if (!rules.Contains(rule))
            {
                rules.Add(rule);
            }
        }

        if (pendingDayPhrase is not null)
        {
            warningList.Add($"'{pendingDayPhrase}' icin saat bulunamadi: '{scheduleText}'.");
        }

        if (rules.Count == 0 && warningList.Count == 0)
        {
            warningList.Add($"Zamanlama metni cozumlenemedi: '{scheduleText}'.");
        }

        return rules;
    }

    /// <summary>
    /// Büyük harfe çevirir ve Türkçe harfleri katlar: "Hafta içi" → "HAFTA ICI".
    /// </summary>
    private static string Fold(string text)
    {
        var upper = text.Trim().ToUpperInvariant();
        var sb = new StringBuilder(upper.Length);
        foreach (var ch in upper)
        {
            sb.Append(ch switch
            {
                'Ç' => 'C',
                'Ğ' => 'G',
                'Ö' => 'O',
                'Ş' => 'S',
                'Ü' => 'U',
                'İ' => 'I',
                'ı' => 'I',
                _ => ch
            });
        }

        return sb.ToString();
    }
}
