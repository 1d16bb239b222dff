/*
 * Contract that scans one downloaded file, given by its path, under the given ransomware
 * protection options.
 */
namespace Calritix.Backup.Application.Backup;

public interface IDownloadedFileRansomwareScanner
{
    Task<RansomwareScanResult> ScanAsync(string filePath, Calritix.Backup.Shared.Configuration.RansomwareProtectionOptions options, CancellationToken cancellationToken = default);
}
