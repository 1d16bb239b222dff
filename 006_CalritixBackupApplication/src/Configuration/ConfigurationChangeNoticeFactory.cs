using Calritix.Backup.Application.Notifications;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.Common.Localization;

namespace Calritix.Backup.Application.Configuration;

/// <summary>
/// Composes the human-readable <see cref="ConfigurationChangeNotice"/>  for a configuration write from a
/// "before" snapshot and the "after" state. Sensitive values (database passwords) are never stored in a
/// snapshot — only their presence is captured, so the notice can say "password set" / "password cleared"
/// without ever exposing the secret itself. No-op writes (nothing actually differs) yield
/// <see langword="null"/>, so the caller can skip notifying for them.
/// </summary>
internal static class ConfigurationChangeNoticeFactory
{
    /// <summary>
    /// These texts are shown as values in the notice. "(yok)" is also the text for an absent
    /// scalar, so an empty list and a missing scalar look the same.
    /// </summary>
    private const string EmptyPlaceholder = "(yok)";
    private const string RedactedSet = "Ayarlandı";
    private const string RedactedCleared = "Kaldırıldı";

    /// <summary>Notice for a newly added database source.</summary>
    public static ConfigurationChangeNotice ForDatabaseSourceCreated(DatabaseSourceOptions source) =>
        new(ConfigurationEntityKind.DatabaseSource, ConfigurationChangeKind.Created, source.Name, []);

    /// <summary>Notice for a deleted database source (the snapshot is already gone, so only the name is known).</summary>
    public static ConfigurationChangeNotice ForDatabaseSourceDeleted(string name) =>
        new(ConfigurationEntityKind.DatabaseSource, ConfigurationChangeKind.Deleted, name, []);

    /// <summary>Notice for an edited database source, or <see langword="null"/> when nothing differs.</summary>
    public static ConfigurationChangeNotice? ForDatabaseSourceUpdated(DatabaseSourceSnapshot before, DatabaseSourceOptions after)
    {
        var changes = new List<ConfigurationFieldChange>();
        AddIfChanged(changes, "Ad", before.Name, after.Name);
        AddIfChanged(changes, "Etkin", FormatBool(before.IsEnabled), FormatBool(after.IsEnabled));
        AddIfChanged(changes, "Sağlayıcı", before.Provider.GetDisplayName(), after.Provider.GetDisplayName());
        // Host and the other connection fields live under after.Connection but are flat on the
        // snapshot. A field added to one side must be added to the other, or its changes will go
        // unreported.
        AddIfChanged(changes, "Sunucu", before.Host, after.Connection.Host);
        AddIfChanged(changes, "Port", FormatPort(before.Port), FormatPort(after.Connection.Port));
        AddListIfChanged(changes, "Veritabanları", before.DatabaseNames, after.Connection.DatabaseNames);
        AddIfChanged(changes, "Kullanıcı adı", before.UserName, after.Connection.UserName);
        // The after side is reduced to the same presence flag the snapshot stores, so both sides
        // are compared on equal terms.
        AddPasswordChangeIfAny(changes, before.HasPassword, HasValue(after.Connection.Password));
        AddIfChanged(changes, "Windows kimlik doğrulaması", FormatBool(before.UseIntegratedSecurity), FormatBool(after.Connection.UseIntegratedSecurity));
        AddIfChanged(changes, "Bağlantı şifreleme", FormatBool(before.EncryptConnection), FormatBool(after.Connection.EncryptConnection));
        AddIfChanged(changes, "Sunucu sertifikasına güven", FormatBool(before.TrustServerCertificate), FormatBool(after.Connection.TrustServerCertificate));
        AddIfChanged(changes, "Paylaşılan yedek yolu", before.SharedBackupPath, after.Connection.SharedBackupPath);
        // int.ToString uses the current culture. The before and after values are formatted the
        // same way, so the comparison is unaffected.
        AddIfChanged(changes, "Komut zaman aşımı (sn)", before.BackupCommandTimeoutSeconds.ToString(), after.BackupCommandTimeoutSeconds.ToString());

        // An empty change list means a no-op write. Returning null lets the caller skip the
        // notice.
        return changes.Count == 0
            ? null
            : new ConfigurationChangeNotice(ConfigurationEntityKind.DatabaseSource, ConfigurationChangeKind.Updated, after.Name, changes);
    }

    /// <summary>Notice for a newly added file system source.</summary>
    public static ConfigurationChangeNotice ForFileSourceCreated(FileSystemSourceOptions source) =>
        new(ConfigurationEntityKind.FileSource, ConfigurationChangeKind.Created, source.Name, []);

    /// <summary>Notice for a deleted file system source (the snapshot is already gone, so only the name is known).</summary>
    public static ConfigurationChangeNotice ForFileSourceDeleted(string name) =>
        new(ConfigurationEntityKind.FileSource, ConfigurationChangeKind.Deleted, name, []);

    /// <summary>Notice for an edited file system source, or <see langword="null"/> when nothing differs.</summary>
    public static ConfigurationChangeNotice? ForFileSourceUpdated(FileSourceSnapshot before, FileSystemSourceOptions after)
    {
        var changes = new List<ConfigurationFieldChange>();
        AddIfChanged(changes, "Ad", before.Name, after.Name);
        AddIfChanged(changes, "Etkin", FormatBool(before.IsEnabled), FormatBool(after.IsEnabled));
        AddListIfChanged(changes, "Dahil edilen yollar", before.IncludePaths, after.IncludePaths);
        AddListIfChanged(changes, "Hariç tutma desenleri", before.ExcludePatterns, after.ExcludePatterns);
        AddIfChanged(changes, "Sembolik bağlantıları izle", FormatBool(before.FollowSymlinks), FormatBool(after.FollowSymlinks));
        AddIfChanged(changes, "Boş klasörleri koru", FormatBool(before.PreserveEmptyDirectories), FormatBool(after.PreserveEmptyDirectories));
        AddIfChanged(changes, "Sıkıştır", FormatBool(before.Compress), FormatBool(after.Compress));
        AddIfChanged(changes, "Şifrele", FormatBool(before.Encrypt), FormatBool(after.Encrypt));

        return changes.Count == 0
            ? null
            : new ConfigurationChangeNotice(ConfigurationEntityKind.FileSource, ConfigurationChangeKind.Updated, after.Name, changes);
    }

    /// <summary>Notice for a newly added backup job.</summary>
    public static ConfigurationChangeNotice ForBackupJobCreated(BackupJobOptions job) =>
        new(ConfigurationEntityKind.BackupJob, ConfigurationChangeKind.Created, job.Name, []);

    /// <summary>Notice for a deleted backup job (the snapshot is already gone, so only the name is known).</summary>
    public static ConfigurationChangeNotice ForBackupJobDeleted(string name) =>
        new(ConfigurationEntityKind.BackupJob, ConfigurationChangeKind.Deleted, name, []);

    /// <summary>
    /// Notice for an edited backup job, or <see langword="null"/> when nothing differs. Links to databases,
    /// file systems and targets are compared by resolved name so the notice reads "Backup A, Backup B" rather
    /// than raw ID strings.
    /// </summary>
    public static ConfigurationChangeNotice? ForBackupJobUpdated(
        BackupJobSnapshot before,
        BackupJobOptions after,
        BackupConfiguration configuration)
    {
        var changes = new List<ConfigurationFieldChange>();
        AddIfChanged(changes, "Ad", before.Name, after.Name);
        AddIfChanged(changes, "Etkin", FormatBool(before.IsEnabled), FormatBool(after.IsEnabled));
        AddIfChanged(changes, "Zamanlama türü", before.ScheduleKind.GetDisplayName(), after.ScheduleKind.GetDisplayName());
        AddIfChanged(changes, "Cron ifadesi", before.CronExpression, after.CronExpression);
        AddIfChanged(changes, "Saat dilimi", before.TimeZoneId, after.TimeZoneId);
        AddIfChanged(changes, "Maks. eşzamanlı çalışma", before.MaxConcurrentRuns.ToString(), after.MaxConcurrentRuns.ToString());
        AddIfChanged(changes, "Maks. paralellik", before.MaxParallelism.ToString(), after.MaxParallelism.ToString());
        AddIfChanged(changes, "Bitiş tarihi", FormatDate(before.EndDate), FormatDate(after.EndDate));
        AddIfChanged(changes, "Saklama süresi (gün)", before.RetentionDays.ToString(), after.RetentionDays.ToString());

        // The before and after ids are both resolved against the current configuration. A link to
        // an item that has since been renamed therefore shows the new name on both sides.
        AddListIfChanged(
            changes,
            "Veritabanı kaynakları",
            ResolveNames(before.DatabaseSourceIds, configuration.DatabaseSources, item => item.Id, item => item.Name),
            ResolveNames(after.DatabaseSourceIds, configuration.DatabaseSources, item => item.Id, item => item.Name));
        AddListIfChanged(
            changes,
            "Dosya kaynakları",
            ResolveNames(before.FileSystemSourceIds, configuration.FileSystemSources, item => item.Id, item => item.Name),
            ResolveNames(after.FileSystemSourceIds, configuration.FileSystemSources, item => item.Id, item => item.Name));
        AddListIfChanged(
            changes,
            "Hedefler",
            ResolveNames(before.StorageTargetIds, configuration.StorageTargets, item => item.Id, item => item.Name),
            ResolveNames(after.StorageTargetIds, configuration.StorageTargets, item => item.Id, item => item.Name));

        // Only whether a job-specific ransomware setting exists is compared. Edits inside an
        // existing custom setting produce no entry here.
        var beforeHasCustomRansomware = before.HasCustomRansomwareProtection;
        var afterHasCustomRansomware = after.RansomwareProtection is not null;
        if (beforeHasCustomRansomware != afterHasCustomRansomware)
        {
            changes.Add(new ConfigurationFieldChange(
                "Ransomware koruması (işe özel)",
                beforeHasCustomRansomware ? "Özelleştirilmiş" : "Genel ayar kullanılıyor",
                afterHasCustomRansomware ? "Özelleştirilmiş" : "Genel ayar kullanılıyor"));
        }

        AddIfChanged(changes, "Dosya yedekleme modu", before.FileBackupMode.GetDisplayName(), after.FileBackupMode.GetDisplayName());
        AddIfChanged(changes, "Tam yedek aralığı (run)", before.FullBackupIntervalRuns.ToString(), after.FullBackupIntervalRuns.ToString());

        return changes.Count == 0
            ? null
            : new ConfigurationChangeNotice(ConfigurationEntityKind.BackupJob, ConfigurationChangeKind.Updated, after.Name, changes);
    }

    /// <summary>Notice for a newly added storage target.</summary>
    public static ConfigurationChangeNotice ForStorageTargetCreated(StorageTargetOptions target) =>
        new(ConfigurationEntityKind.StorageTarget, ConfigurationChangeKind.Created, target.Name, []);

    /// <summary>Notice for a deleted storage target (the snapshot is already gone, so only the name is known).</summary>
    public static ConfigurationChangeNotice ForStorageTargetDeleted(string name) =>
        new(ConfigurationEntityKind.StorageTarget, ConfigurationChangeKind.Deleted, name, []);

    /// <summary>Notice for an edited storage target, or <see langword="null"/> when nothing differs.</summary>
    public static ConfigurationChangeNotice? ForStorageTargetUpdated(StorageTargetSnapshot before, StorageTargetOptions after)
    {
        var changes = new List<ConfigurationFieldChange>();
        AddIfChanged(changes, "Ad", before.Name, after.Name);
        AddIfChanged(changes, "Etkin", FormatBool(before.IsEnabled), FormatBool(after.IsEnabled));
        // Only the name, enabled flag and provider are tracked, so edits to any other target
        // setting yield null.
        AddIfChanged(changes, "Sağlayıcı", before.Provider.GetDisplayName(), after.Provider.GetDisplayName());

        return changes.Count == 0
            ? null
            : new ConfigurationChangeNotice(ConfigurationEntityKind.StorageTarget, ConfigurationChangeKind.Updated, after.Name, changes);
    }

    /// <summary>
    /// Notice for a pure enable/disable toggle — callers already know the before/after flag, so no
    /// snapshot is needed. Always returns a non-<c>null</c> notice.
    /// </summary>
    public static ConfigurationChangeNotice ForEnabledToggled(
        ConfigurationEntityKind kind,
        string entityName,
        bool previouslyEnabled,
        bool nowEnabled) =>
        new(kind, ConfigurationChangeKind.Updated, entityName, [new ConfigurationFieldChange("Etkin", FormatBool(previouslyEnabled), FormatBool(nowEnabled))]);

    /// <summary>
    /// Immutable copy of the editable fields of a <see cref="DatabaseSourceOptions"/>. Sensitive values
    /// (the connection password) are reduced to a boolean presence flag so the notice never carries the
    /// secret itself.
    /// </summary>
    public sealed record DatabaseSourceSnapshot(
        string Name,
        bool IsEnabled,
        DatabaseProviderKind Provider,
        string? Host,
        int? Port,
        IReadOnlyList<string> DatabaseNames,
        string? UserName,
        bool HasPassword,
        bool UseIntegratedSecurity,
        bool EncryptConnection,
        bool TrustServerCertificate,
        string? SharedBackupPath,
        int BackupCommandTimeoutSeconds)
    {
        /// <summary>
        /// The database names are copied into a new list, so later edits to the options cannot
        /// change this snapshot's before side.
        /// </summary>
        public static DatabaseSourceSnapshot From(DatabaseSourceOptions source) => new(
            source.Name,
            source.IsEnabled,
            source.Provider,
            source.Connection.Host,
            source.Connection.Port,
            [.. source.Connection.DatabaseNames],
            source.Connection.UserName,
            HasValue(source.Connection.Password),
            source.Connection.UseIntegratedSecurity,
            source.Connection.EncryptConnection,
            source.Connection.TrustServerCertificate,
            source.Connection.SharedBackupPath,
            source.BackupCommandTimeoutSeconds);
    }

    /// <summary>Immutable copy of the editable fields of a <see cref="FileSystemSourceOptions"/>.</summary>
    public sealed record FileSourceSnapshot(
        string Name,
        bool IsEnabled,
        IReadOnlyList<string> IncludePaths,
        IReadOnlyList<string> ExcludePatterns,
        bool FollowSymlinks,
        bool PreserveEmptyDirectories,
        bool Compress,
        bool Encrypt)
    {
        /// <summary>
        /// The path and pattern lists are copied for the same reason: the snapshot must keep its
        /// before values after the options are edited.
        /// </summary>
        public static FileSourceSnapshot From(FileSystemSourceOptions source) => new(
            source.Name,
            source.IsEnabled,
            [.. source.IncludePaths],
            [.. source.ExcludePatterns],
            source.FollowSymlinks,
            source.PreserveEmptyDirectories,
            source.Compress,
            source.Encrypt);
    }

    /// <summary>
    /// Immutable copy of the editable fields of a <see cref="BackupJobOptions"/>. Link lists are captured
    /// as the raw ID strings — names are resolved against the configuration only at composition time,
    /// when both the before and after sides can be looked up directly.
    /// </summary>
    public sealed record BackupJobSnapshot(
        string Name,
        bool IsEnabled,
        BackupScheduleKind ScheduleKind,
        string? CronExpression,
        string TimeZoneId,
        int MaxConcurrentRuns,
        int MaxParallelism,
        DateTimeOffset? EndDate,
        int RetentionDays,
        IReadOnlyList<string> DatabaseSourceIds,
        IReadOnlyList<string> FileSystemSourceIds,
        IReadOnlyList<string> StorageTargetIds,
        bool HasCustomRansomwareProtection,
        FileBackupMode FileBackupMode,
        int FullBackupIntervalRuns)
    {
        /// <summary>
        /// The link ids are stored unresolved, and names are looked up later, at compose time,
        /// against a single configuration.
        /// </summary>
        public static BackupJobSnapshot From(BackupJobOptions job) => new(
            job.Name,
            job.IsEnabled,
            job.ScheduleKind,
            job.CronExpression,
            job.TimeZoneId,
            job.MaxConcurrentRuns,
            job.MaxParallelism,
            job.EndDate,
            job.RetentionDays,
            [.. job.DatabaseSourceIds],
            [.. job.FileSystemSourceIds],
            [.. job.StorageTargetIds],
            job.RansomwareProtection is not null,
            job.FileBackupMode,
            job.FullBackupIntervalRuns);
    }

    /// <summary>Immutable copy of the editable fields of a <see cref="StorageTargetOptions"/>.</summary>
    public sealed record StorageTargetSnapshot(
        string Name,
        bool IsEnabled,
        StorageProviderKind Provider)
    {
        public static StorageTargetSnapshot From(StorageTargetOptions target) => new(target.Name, target.IsEnabled, target.Provider);
    }

    /// <summary>
    /// Whitespace-only counts as absent. A password of spaces is treated as no password, both in
    /// the snapshot flag and in the after side.
    /// </summary>
    private static bool HasValue(string? value) => !string.IsNullOrWhiteSpace(value);

    private static void AddIfChanged(List<ConfigurationFieldChange> changes, string label, string? before, string? after)
    {
        // Null and empty compare equal here, so a null-to-"" edit is not reported. Whitespace is
        // compared ordinally, so "" to " " counts as a change even though both display as the
        // placeholder.
        var beforeText = before ?? string.Empty;
        var afterText = after ?? string.Empty;
        if (!string.Equals(beforeText, afterText, StringComparison.Ordinal))
        {
            changes.Add(new ConfigurationFieldChange(label, FormatOrPlaceholder(before), FormatOrPlaceholder(after)));
        }
    }

    /// <summary>
    /// Only a switch between having and not having a password is reported. Changing one non-empty
    /// password to another leaves both flags true, so it produces no entry and the secret is never
    /// compared or shown.
    /// </summary>
    private static void AddPasswordChangeIfAny(List<ConfigurationFieldChange> changes, bool hadPasswordBefore, bool hasPasswordAfter)
    {
        if (hadPasswordBefore == hasPasswordAfter)
        {
            return;
        }

        changes.Add(new ConfigurationFieldChange(
            "Parola",
            hadPasswordBefore ? RedactedSet : RedactedCleared,
            hasPasswordAfter ? RedactedSet : RedactedCleared));
    }

    private static void AddListIfChanged(
        List<ConfigurationFieldChange> changes,
        string label,
        IReadOnlyList<string> before,
        IReadOnlyList<string> after)
    {
        // Lists are compared as case-insensitive sets, so reordering, duplicates or a case-only
        // change such as "Logs" to "logs" produce no change entry.
        var beforeSet = new HashSet<string>(before, StringComparer.OrdinalIgnoreCase);
        var afterSet = new HashSet<string>(after, StringComparer.OrdinalIgnoreCase);

        // When the sets differ, the original lists are shown in their given order and with any
        // duplicates, not the deduplicated sets.
        if (beforeSet.SetEquals(afterSet))
        {
            return;
        }

        changes.Add(new ConfigurationFieldChange(label, DescribeList(before), DescribeList(after)));
    }

    /// <summary>
    /// An empty list shows "(yok)" instead of an empty string, so a cleared list still reads
    /// clearly.
    /// </summary>
    private static string DescribeList(IReadOnlyList<string> values) =>
        values.Count == 0 ? EmptyPlaceholder : string.Join(", ", values);

    /// <summary>
    /// Null, empty and whitespace-only values all display as "(yok)". A change between two such
    /// values therefore reads "(yok)" on both sides.
    /// </summary>
    private static string FormatOrPlaceholder(string? value) => HasValue(value) ? value! : EmptyPlaceholder;

    private static string FormatBool(bool value) => value ? "Evet" : "Hayır";

    /// <summary>
    /// A null port shows the placeholder, and port 0 shows "0", so null and 0 count as different
    /// values.
    /// </summary>
    private static string FormatPort(int? port) => port?.ToString() ?? EmptyPlaceholder;

    /// <summary>
    /// The "g" format uses the server's local time zone and current culture, so the same date can
    /// read differently on different hosts. A null date means no end and shows as "Süresiz".
    /// </summary>
    private static string FormatDate(DateTimeOffset? date) => date?.LocalDateTime.ToString("g") ?? "Süresiz";

    private static List<string> ResolveNames<TSource>(
        IReadOnlyList<string> ids,
        IReadOnlyList<TSource> all,
        Func<TSource, string> idSelector,
        Func<TSource, string> nameSelector)
    {
        // Ids and names compare case-insensitively, so "DB1" and "db1" resolve to the same source.
        // ToDictionary throws if two items in the list share an id under that comparer, which
        // makes a duplicate id fail the whole notice.
        var lookup = all.ToDictionary(idSelector, nameSelector, StringComparer.OrdinalIgnoreCase);
        // An id with no match (for example, a source deleted since the snapshot) stays as the raw
        // id string, so the list keeps the same length and order as the input ids.
        return ids.Select(id => lookup.TryGetValue(id, out var name) ? name : id).ToList();
    }
}
