/*
 * Contract that loads and saves one ransomware manifest per source id. The manifest is a read-only
 * dictionary from string keys to RansomwareManifestEntry values.
 */
namespace Calritix.Backup.Application.Backup;

public interface IRansomwareManifestStore
{
    Task<IReadOnlyDictionary<string, RansomwareManifestEntry>> LoadAsync(string sourceId, CancellationToken cancellationToken = default);

    Task SaveAsync(string sourceId, IReadOnlyDictionary<string, RansomwareManifestEntry> manifest, CancellationToken cancellationToken = default);
}
