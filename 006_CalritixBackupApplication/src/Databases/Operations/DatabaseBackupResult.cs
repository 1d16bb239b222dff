/*
 * Describes a finished backup file: its path, size, creation time, provider, database and optional
 * SHA-256 checksum.
 */
namespace Calritix.Backup.Application.Databases.Operations;

public sealed record DatabaseBackupResult(
    string FilePath,
    long SizeBytes,
    DateTimeOffset CreatedAt,
    string Provider,
    string DatabaseName,
    string? Sha256Checksum = null);
