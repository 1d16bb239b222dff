/*
 * Checks the file-system artifact builder: which files go into the zip, when a run is full or
 * incremental, what the updated manifest records, and how encrypted sources are written. Each
 * build gets its own working folder, and a later run in a chain passes the earlier run's
 * UpdatedManifest as PreviousManifest, which is how the builder knows what changed.
 */
using System.IO.Compression;
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Tests.Shared;

namespace Calritix.Backup.Tests.Application;

public sealed class FileSystemBackupArtifactBuilderTests
{
    /// <summary>
    /// Entry names are sorted so the assertions do not depend on the order the builder wrote them.
    /// </summary>
    private static string[] EntryNames(string zipPath)
    {
        using var archive = ZipFile.OpenRead(zipPath);
        return archive.Entries.Select(entry => entry.FullName).Order().ToArray();
    }

    [Fact]
    public async Task Full_run_then_differential_run_takes_only_the_changed_file()
    {
        using var folder = new TempFolder();
        folder.File("Belgeler/a.txt", "birinci");
        var changed = folder.File("Belgeler/alt/b.txt", "ikinci");
        folder.File("Belgeler/c.tmp", "geçici");
        var source = new FileSystemSourceOptions
        {
            Name = "Belgeler",
            IncludePaths = [Path.Combine(folder.Path, "Belgeler")],
            ExcludePatterns = ["*.tmp"],
        };
        var builder = new FileSystemBackupArtifactBuilder();

        // There is no previous manifest, so even in Differential mode this run is a full one.
        var full = await builder.BuildAsync(new FileSystemBackupBuildRequest(
            source, folder.File("work1/"), "job-1", "run-1", FileBackupMode.Differential));

        Assert.False(full.IsIncremental);
        Assert.Equal(FileBackupArtifactKind.Full, full.Artifact.ArtifactKind);
        Assert.Null(full.Artifact.ParentRunId);
        // Entry names are relative to the include folder's parent, so they start with "Belgeler/";
        // c.tmp is left out by the "*.tmp" pattern.
        Assert.Equal(["Belgeler/a.txt", "Belgeler/alt/b.txt"], EntryNames(full.Artifact.FilePath));
        // A full run becomes the chain's last full with zero runs since it, and the manifest lists
        // two files, so the excluded c.tmp is not counted.
        Assert.Equal(("run-1", 0, 2), (full.UpdatedManifest.LastFullRunId, full.UpdatedManifest.RunsSinceLastFull, full.UpdatedManifest.Files.Count));

        File.WriteAllText(changed, "ikinci, değişti");
        var differential = await builder.BuildAsync(new FileSystemBackupBuildRequest(
            source, folder.File("work2/"), "job-1", "run-2", FileBackupMode.Differential, PreviousManifest: full.UpdatedManifest));

        // Only b.txt changed, so only it is archived; the parent is run-1, the last full, and the
        // manifest still lists both files while RunsSinceLastFull rises to 1.
        Assert.True(differential.IsIncremental);
        Assert.Equal(FileBackupArtifactKind.Incremental, differential.Artifact.ArtifactKind);
        Assert.Equal("run-1", differential.Artifact.ParentRunId);
        Assert.Equal(["Belgeler/alt/b.txt"], EntryNames(differential.Artifact.FilePath));
        Assert.Equal(("run-1", 1, 2), (differential.UpdatedManifest.LastFullRunId, differential.UpdatedManifest.RunsSinceLastFull, differential.UpdatedManifest.Files.Count));
    }

    [Fact]
    public async Task Full_mode_and_the_full_interval_start_a_new_chain()
    {
        using var folder = new TempFolder();
        folder.File("data/a.txt", "a");
        var source = new FileSystemSourceOptions { Name = "data", IncludePaths = [Path.Combine(folder.Path, "data")] };
        // A manifest whose last full was run-1, five runs ago, with an empty file list.
        var previous = new FileBackupManifest("job-1", source.Id, "run-1", 5, []);
        var builder = new FileSystemBackupArtifactBuilder();

        // With five runs since the full and a full due every six runs, run-7 is built as a full
        // and becomes the new LastFullRunId.
        var dueFull = await builder.BuildAsync(new FileSystemBackupBuildRequest(
            source, folder.File("w1/"), "job-1", "run-7", FileBackupMode.Differential, FullBackupIntervalRuns: 6, PreviousManifest: previous));
        var fullMode = await builder.BuildAsync(new FileSystemBackupBuildRequest(
            source, folder.File("w2/"), "job-1", "run-8", FileBackupMode.Full, PreviousManifest: previous));

        // The previous manifest lists no files, so a.txt would be archived in either case;
        // IsIncremental is what tells a full run from an incremental one here.
        Assert.False(dueFull.IsIncremental);
        Assert.Equal("run-7", dueFull.UpdatedManifest.LastFullRunId);
        Assert.False(fullMode.IsIncremental);
        // Full mode ignores the previous manifest and archives every file.
        Assert.Equal(["data/a.txt"], EntryNames(fullMode.Artifact.FilePath));
    }

    [Fact]
    public async Task Encrypted_sources_are_written_in_the_requested_format()
    {
        using var folder = new TempFolder();
        folder.File("data/a.txt", "a");
        var source = new FileSystemSourceOptions { Name = "data", IncludePaths = [Path.Combine(folder.Path, "data")], Encrypt = true };
        var builder = new FileSystemBackupArtifactBuilder();

        // Pbes2Aes keeps the .zip name and encrypts inside the zip, while LegacyAesCbc wraps the
        // whole zip in a file ending ".zip.cbenc".
        var zipAes = await builder.BuildAsync(new FileSystemBackupBuildRequest(
            source, folder.File("w1/"), "job-1", "run-1", EncryptionPassword: "Parola-1", EncryptionFormat: BackupEncryptionFormat.Pbes2Aes));
        var legacy = await builder.BuildAsync(new FileSystemBackupBuildRequest(
            source, folder.File("w2/"), "job-1", "run-2", EncryptionPassword: "Parola-1", EncryptionFormat: BackupEncryptionFormat.LegacyAesCbc));

        Assert.EndsWith(".zip", zipAes.Artifact.FileName);
        Assert.True(ZipAesEncryptor.IsEncryptedZip(zipAes.Artifact.FilePath));
        Assert.EndsWith(".zip.cbenc", legacy.Artifact.FileName);
        Assert.True(BackupFileEncryptor.IsEncryptedFile(legacy.Artifact.FilePath));
        // SizeBytes is the encrypted file's size, and the working folder holds only that file,
        // with no plain zip left beside it.
        Assert.Equal(new FileInfo(legacy.Artifact.FilePath).Length, legacy.Artifact.SizeBytes);
        Assert.Single(Directory.GetFiles(folder.File("w2/")));
        // An encrypted source with no password fails the build instead of writing an unencrypted
        // copy.
        await Assert.ThrowsAsync<InvalidOperationException>(() => builder.BuildAsync(new FileSystemBackupBuildRequest(
            source, folder.File("w3/"), "job-1", "run-3")));
    }
}
