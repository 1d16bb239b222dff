/*
 * Checks which records LegacyBackupHistoryReader keeps from a LiteDB history file written directly
 * here. Seven records are seeded in backup_details. Only the successful, undeleted one with a
 * remote name and start time is kept, along with an old-format one that lacks IsDeleted, Sha256
 * and FinishedAt and has a text run id. Failed, deleted, empty-name and start-less records,
 * including one with neither Success nor StartedAt, are left out. A second test shows that a file
 * with no backup_details collection reads as an empty list.
 */
using Calritix.Backup.Migrator.Migration;
using Calritix.Backup.Tests.Shared;
using LiteDB;

namespace Calritix.Backup.Tests.Migrator;

public sealed class LegacyBackupHistoryReaderTests
{
    [Fact]
    public void Reads_successful_records_and_old_ones_without_IsDeleted_skips_failed_deleted_and_incomplete()
    {
        using var folder = new TempFolder();
        var path = folder.File("backup-history.db");
        var runId = Guid.NewGuid();
        var started = new DateTime(2024, 5, 6, 2, 30, 0, DateTimeKind.Local);
        // The using block closes the database before the reader opens the same file.
        using (var db = new LiteDatabase(new ConnectionString { Filename = path, Connection = ConnectionType.Direct }))
        {
            var details = db.GetCollection("backup_details");
            var ok = Record("Muhasebe", true, false, "mssql-databases/Muhasebe/a.bak", runId, started);
            ok["Sha256"] = "ab12";
            ok["FinishedAt"] = started.AddMinutes(5);
            details.Insert(ok);
            details.Insert(Record("Muhasebe", false, false, "mssql-databases/Muhasebe/b.bak", Guid.NewGuid(), started));
            details.Insert(Record("Muhasebe", true, true, "mssql-databases/Muhasebe/c.bak", Guid.NewGuid(), started));
            // Success and not deleted, but an empty remote name, so the reader is expected to skip
            // this record.
            details.Insert(Record("Muhasebe", true, false, "", Guid.NewGuid(), started));
            // Old format: no IsDeleted, Sha256 or FinishedAt, a text run id.
            var old = Record("Stok", true, null, "mssql-databases/Stok/d.bak", null, started.AddDays(-1));
            // The Guid run id set by Record is replaced with a string, as old files stored it. The
            // reader returns that string unchanged.
            old["RunId"] = "run-7";
            details.Insert(old);
            // Neither Success nor StartedAt: skipped, not thrown on.
            details.Insert(Record("Stok", null, null, "mssql-databases/Stok/e.bak", Guid.NewGuid(), null));
            // Successful but without StartedAt, so it is skipped too. Of the seven records, this
            // leaves only "ok" and "old".
            details.Insert(Record("Stok", true, false, "mssql-databases/Stok/f.bak", Guid.NewGuid(), null));
        }

        var read = LegacyBackupHistoryReader.ReadSuccessfulDetails(path);

        Assert.Equal(2, read.Count);
        var first = Assert.Single(read, d => d.DatabaseName == "Muhasebe");
        // The Guid run id is read back in its string form, and the size of 1024 comes from Record.
        // The final constructor argument is expected to be null for these records.
        Assert.Equal(
            new LegacyBackupDetail(runId.ToString(), "Muhasebe", "a.bak", "mssql-databases/Muhasebe/a.bak", 1024, "ab12", started, started.AddMinutes(5), null),
            first);
        var oldRecord = Assert.Single(read, d => d.DatabaseName == "Stok");
        Assert.Equal("run-7", oldRecord.RunId);
        Assert.Null(oldRecord.Sha256);
        Assert.Null(oldRecord.FinishedAt);
        Assert.Equal(started.AddDays(-1), oldRecord.StartedAt);
    }

    [Fact]
    public void A_file_without_backup_details_gives_an_empty_list()
    {
        using var folder = new TempFolder();
        var path = folder.File("backup-history.db");
        using (var db = new LiteDatabase(new ConnectionString { Filename = path, Connection = ConnectionType.Direct }))
        {
            // Only an unrelated collection exists, so the reader must return an empty list rather
            // than throw.
            db.GetCollection("backup_runs").Insert(new BsonDocument { ["Result"] = "Success" });
        }

        Assert.Empty(LegacyBackupHistoryReader.ReadSuccessfulDetails(path));
    }

    /// <summary>
    /// A null argument leaves that field out of the document entirely, which is how the tests
    /// imitate older record formats. FileName comes from the remote name, so an empty remote name
    /// also gives an empty FileName.
    /// </summary>
    private static BsonDocument Record(string database, bool? success, bool? deleted, string remote, Guid? runId, DateTime? started)
    {
        var doc = new BsonDocument
        {
            ["DatabaseName"] = database,
            ["FileName"] = Path.GetFileName(remote),
            ["RemoteObjectName"] = remote,
            ["SizeBytes"] = 1024L,
        };
        if (success is not null) doc["Success"] = success.Value;
        if (deleted is not null) doc["IsDeleted"] = deleted.Value;
        if (runId is not null) doc["RunId"] = runId.Value;
        if (started is not null) doc["StartedAt"] = started.Value;
        return doc;
    }
}
