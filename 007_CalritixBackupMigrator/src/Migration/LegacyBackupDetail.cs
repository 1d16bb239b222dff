/*
 * Holds one legacy backup run's file details as a positional record with size, hash, timing and
 * error text.
 */
using System;
using System.Runtime.CompilerServices;

namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// Record equality compares all nine values; FinishedAt is the only nullable member.
/// </summary>
public sealed record LegacyBackupDetail(
    string RunId,
    string DatabaseName,
    string FileName,
    string RemoteObjectName,
    long SizeBytes,
    string Sha256,
    DateTime StartedAt,
    DateTime? FinishedAt,
    string ErrorMessage
    );
