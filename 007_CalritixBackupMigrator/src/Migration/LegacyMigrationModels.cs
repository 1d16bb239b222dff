/*
 * Immutable records used by the migration: an item pairing a source backup detail with its new
 * object key, the settings for the target bucket connection, and summary counts and error messages
 * for the copy and catalog steps.
 */
using System.Collections.Generic;

namespace Calritix.Backup.Migrator.Migration;

public sealed record LegacyMigrationItem(
    LegacyBackupDetail Source,
    string NewObjectKey);

public sealed record MigrationTargetConnection(
    string Endpoint,
    string BucketName,
    string AccessKey,
    string SecretKey,
    bool UseSsl);

public sealed record MigrationCopyResult(
    int Total,
    int Copied,
    int Skipped,
    int Failed,
    int ServerSideCopied,
    IReadOnlyList<string> Errors);

public sealed record MigrationCatalogResult(
    int TotalRuns,
    int Uploaded,
    int Failed,
    IReadOnlyList<string> Errors);
