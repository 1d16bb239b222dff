using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// Eski LiteDB geçmiş dosyasını salt-okunur açarak başarılı yedekleme kayıtlarını okur.
/// </summary>
public static class LegacyBackupHistoryReader
{
    /// <summary>
    /// <c>backup_details</c> koleksiyonundan yalnız <b>Success = true</b>, <b>IsDeleted = false</b> ve
    /// <c>RemoteObjectName</c>'i dolu olan kayıtları okur; koleksiyon yoksa boş liste döner.
    /// </summary>
    public static IReadOnlyList<LegacyBackupDetail> ReadSuccessfulDetails(string dbPath)
    {
        // Direct connection with ReadOnly, so reading the old history file does not write to it.
        using var db = new LiteDatabase(new ConnectionString
        {
            Filename = dbPath,
            Connection = ConnectionType.Direct,
            ReadOnly = true,
        });

        // A history file without the collection counts as "no successful uploads" rather than an
        // error.
        if (!db.GetCollectionNames().Contains("backup_details", StringComparer.Ordinal))
        {
            return Array.Empty<LegacyBackupDetail>();
        }

        var details = new List<LegacyBackupDetail>();
        foreach (var doc in db.GetCollection("backup_details").FindAll())
        {
            // Only successful, not deleted uploads are kept; a missing field reads as false here,
            // so such a record is skipped.
            if (doc["Success"] != true || doc["IsDeleted"] == true)
            {
                continue;
            }

            // A record without a start time cannot be placed in a dated key, so it is skipped too.
            if (!doc["StartedAt"].IsDateTime)
            {
                continue;
            }

            var remote = doc["RemoteObjectName"].AsString;
            // A row without a remote object name cannot be located in storage, so it is dropped
            // even when it is marked successful.
            if (string.IsNullOrWhiteSpace(remote))
            {
                continue;
            }

            details.Add(new LegacyBackupDetail(
                RunId: ReadRunId(doc["RunId"]),
                DatabaseName: doc["DatabaseName"].AsString,
                FileName: doc["FileName"].AsString,
                RemoteObjectName: remote,
                SizeBytes: doc["SizeBytes"].AsInt64,
                Sha256: doc["Sha256"].IsNull ? null : doc["Sha256"].AsString,
                StartedAt: doc["StartedAt"].AsDateTime,
                FinishedAt: doc["FinishedAt"].IsNull ? null : doc["FinishedAt"].AsDateTime,
                ErrorMessage: doc["ErrorMessage"].IsNull ? null : doc["ErrorMessage"].AsString));
        }

        return details;
    }

    /// <summary>
    /// <c>RunId</c> alanını metne çevirir: Guid ise Guid metni, değilse alanın metin değeri.
    /// </summary>
    private static string? ReadRunId(BsonValue value) => value.IsGuid ? value.AsGuid.ToString() : value.AsString;
}
