/*
 * Contract that scans a file system source under the given ransomware protection options and
 * returns a scan result.
 */
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Sources;

namespace Calritix.Backup.Application.Backup;

public interface IRansomwareScanner
{
    Task<RansomwareScanResult> ScanAsync(FileSystemSourceOptions source, RansomwareProtectionOptions options, CancellationToken cancellationToken = default);
}
