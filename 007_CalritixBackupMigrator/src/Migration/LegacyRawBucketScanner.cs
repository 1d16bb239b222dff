using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// backup-history.db olmadan eski bucket'i tarar: <c>mssql-databases/{Veritabani}/.../{Dosya}</c> altındaki
/// her yedek dosyası bir <see cref="LegacyBackupDetail"/> olur. Başlangıç zamanı dosya adındaki (yoksa
/// klasörlerdeki) tarih-saatten, o da yoksa nesnenin son değişiklik zamanından alınır; yanındaki
/// <c>.sha256</c> dosyası varsa özeti okunur. Taşıma anahtarları bu kayıtlardan üretildiği için aynı
/// bucket her taramada aynı kayıtları verir.
/// </summary>
public static class LegacyRawBucketScanner
{
    private const string Prefix = "mssql-databases/";
    private const string ChecksumExtension = ".sha256";

    /// <summary>
    /// "20240506_023000", "2024-05-06_02-30-00", "2024-05-06" gibi tarih(-saat) parçaları.
    /// </summary>
    private static readonly Regex TimestampPattern = new(
        @"(?<!\d)(?<y>(?:19|20)\d{2})[-_.]?(?<mo>\d{2})[-_.]?(?<d>\d{2})(?:[T_\- ]?(?<h>\d{2})[-_:.]?(?<mi>\d{2})(?:[-_:.]?(?<s>\d{2}))?)?(?!\d)",
        RegexOptions.CultureInvariant);

    private static readonly Regex Sha256Pattern = new("^[0-9a-fA-F]{64}$", RegexOptions.CultureInvariant);

    /// <summary>
    /// Kaynak bucket'i <see cref="LegacyBackupMigrationService.ListSourceObjectsAsync"/> ile listeler.
    /// Veritabanı klasörü veya tarihi bulunamayan dosyalar atlanır; bunlar ve okunamayan özetler uyarı olur.
    /// </summary>
    public static async Task<(IReadOnlyList<LegacyBackupDetail> Details, IReadOnlyList<string> Warnings)> ScanAsync(
        LegacyBackupMigrationService migrationService,
        MigrationTargetConnection source,
        CancellationToken cancellationToken)
    {
        var objects = await migrationService.ListSourceObjectsAsync(source, Prefix, cancellationToken).ConfigureAwait(false);
        var keys = objects.Select(o => o.ObjectKey).ToHashSet(StringComparer.Ordinal);
        var details = new List<LegacyBackupDetail>();
        var warnings = new List<string>();

        foreach (var item in objects.OrderBy(o => o.ObjectKey, StringComparer.Ordinal))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var key = item.ObjectKey;

            // Folder markers and checksum side files are not backups; a checksum is read with its file.
            if (key.EndsWith('/') || key.EndsWith(ChecksumExtension, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var segments = key[Prefix.Length..].Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length < 2)
            {
                warnings.Add($"Veritabani klasoru olmayan dosya atlandi: {key}");
                continue;
            }

            var databaseName = segments[0];
            var fileName = segments[^1];
            var folders = segments[1..^1];

            var startedAt = TryReadTimestamp(fileName)
                ?? Enumerable.Reverse(folders).Select(TryReadTimestamp).FirstOrDefault(t => t.HasValue);
            if (startedAt is null)
            {
                if (item.LastModified is null)
                {
                    warnings.Add($"Tarihi belirlenemeyen dosya atlandi: {key}");
                    continue;
                }

                startedAt = item.LastModified.Value.LocalDateTime;
                warnings.Add($"Dosya adinda tarih yok, son degisiklik zamani kullanildi: {key}");
            }

            // A GUID folder is the legacy run id; otherwise the id is derived from the key, so a
            // rescan gives the same id and therefore the same new object key.
            var runId = folders.FirstOrDefault(f => Guid.TryParse(f, out _)) is { } runFolder
                ? Guid.Parse(runFolder).ToString()
                : new Guid(SHA256.HashData(Encoding.UTF8.GetBytes(key)).AsSpan(0, 16)).ToString();

            string? sha256 = null;
            if (keys.Contains(key + ChecksumExtension))
            {
                var text = await migrationService.TryReadSourceTextAsync(source, key + ChecksumExtension, cancellationToken).ConfigureAwait(false);
                var token = text?.Split((char[]?)null, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                if (token is not null && Sha256Pattern.IsMatch(token))
                {
                    sha256 = token.ToLowerInvariant();
                }
                else
                {
                    warnings.Add($"SHA-256 dosyasi okunamadi: {key}{ChecksumExtension}");
                }
            }

            details.Add(new LegacyBackupDetail(
                RunId: runId,
                DatabaseName: databaseName,
                FileName: fileName,
                RemoteObjectName: key,
                SizeBytes: item.SizeBytes,
                Sha256: sha256,
                StartedAt: startedAt.Value,
                FinishedAt: null,
                ErrorMessage: null));
        }

        return (details, warnings);
    }

    /// <summary>
    /// Metindeki son geçerli tarih(-saat) parçasını okur; yoksa null döner.
    /// </summary>
    private static DateTime? TryReadTimestamp(string text)
    {
        DateTime? found = null;
        foreach (Match match in TimestampPattern.Matches(text))
        {
            int Read(string group) => match.Groups[group].Success
                ? int.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture)
                : 0;

            var (year, month, day, hour, minute, second) = (Read("y"), Read("mo"), Read("d"), Read("h"), Read("mi"), Read("s"));
            if (month is < 1 or > 12 || day < 1 || day > DateTime.DaysInMonth(year, month) || hour > 23 || minute > 59 || second > 59)
            {
                continue;
            }

            found = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
        }

        return found;
    }
}
