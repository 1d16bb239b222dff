namespace Calritix.Backup.Application.Backup;

/// <summary>
/// Decides whether the next run is full or incremental. Files keeps each file's last seen size and
/// write time.
/// </summary>
public sealed record FileBackupManifest(
    string JobId,
    string SourceId,
    string? LastFullRunId,
    int RunsSinceLastFull,
    Dictionary<string, FileBackupManifestEntry> Files);

/// <summary>
/// Manifest dosyasindaki her kaynak dosya icin kaydedilen son goruldugu anlik goruntu.
/// </summary>
public sealed record FileBackupManifestEntry(
    long SizeBytes,
    DateTimeOffset LastWriteTimeUtc);
