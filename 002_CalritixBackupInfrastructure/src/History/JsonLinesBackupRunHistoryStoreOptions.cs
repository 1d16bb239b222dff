using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Infrastructure.History;

public sealed class JsonLinesBackupRunHistoryStoreOptions
{
    /// <summary>
    /// File holding one JSON history record per line, in the order the runs were appended.
    /// </summary>
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "backup-history.jsonl");
}
