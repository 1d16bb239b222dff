/*
 * Holds the full settings of one database backup source, from connection and credentials to
 * command timeout and database names.
 */
using System.Collections.Generic;
using Calritix.Backup.Shared.Databases;

namespace Calritix.Backup.Application.Configuration;

/// <summary>
/// Callers that omit the last three arguments get no shared path, no encryption and no compression.
/// </summary>
public sealed record DatabaseSourceDetail(
    string Id,
    string Name,
    bool IsEnabled,
    DatabaseProviderKind Provider,
    string? Host,
    int? Port,
    IReadOnlyList<string> DatabaseNames,
    string? UserName,
    string? Password,
    bool UseIntegratedSecurity,
    bool EncryptConnection,
    bool TrustServerCertificate,
    int BackupCommandTimeoutSeconds,
    string? SharedBackupPath = null,
    bool Encrypt = false,
    bool Compress = false);
