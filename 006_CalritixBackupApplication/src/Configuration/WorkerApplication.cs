/*
 * Immutable records carry the settings for saving a database or file backup source, with no
 * validation of their own.
 */
namespace Calritix.Backup.Application.Configuration;

using Calritix.Backup.Shared.Databases;

/// <summary>
/// Only the final three parameters have defaults, so callers may omit the shared backup path,
/// compression and encryption, which default to null and off.
/// </summary>
public sealed record SaveDatabaseSourceRequest(
    string Id,
    string Name,
    bool IsEnabled,
    DatabaseProviderKind Provider,
    string Host,
    int? Port,
    IReadOnlyList<string> DatabaseNames,
    string? UserName,
    string? Password,
    bool UseIntegratedSecurity,
    bool EncryptConnection,
    bool TrustServerCertificate,
    int BackupCommandTimeoutSeconds,
    string? SharedBackupPath = null,
    bool Compress = false,
    bool Encrypt = false);

/// <summary>
/// Every parameter, including compression and encryption, must be supplied.
/// </summary>
public sealed record SaveFileSourceRequest(
    string Id,
    string Name,
    bool IsEnabled,
    IReadOnlyCollection<string> IncludePaths,
    IReadOnlyCollection<string> ExcludePatterns,
    bool FollowSymlinks,
    bool PreserveEmptyDirectories,
    bool Compress,
    bool Encrypt);
