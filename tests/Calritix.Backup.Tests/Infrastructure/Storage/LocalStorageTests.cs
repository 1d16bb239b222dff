/*
 * Covers the local file-system storage provider and the provider resolver. The local tests write
 * into a store folder under a temporary directory and check upload, refusal to upload an existing
 * key, listing by prefix, download, delete and cleanup of upload state. Further tests resume a
 * chunked copy from a part file and checkpoint, make the source shrink mid-copy, and ask for
 * write-once mode to get a read-only copy. The last test builds the infrastructure host and
 * resolves every enum value.
 */
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;
using Calritix.Backup.Tests.Infrastructure.Backup;
using Calritix.Backup.Tests.Shared;

namespace Calritix.Backup.Tests.Infrastructure.Storage;

public sealed class LocalStorageTests
{
    [Fact]
    public async Task Local_folder_upload_list_download_delete()
    {
        using var folder = new TempFolder();
        var kit = new StorageTestKit(folder.Path);
        var provider = kit.Resolver.Resolve(StorageProviderKind.LocalFileSystem);
        var target = StorageTestKit.Target(StorageProviderKind.LocalFileSystem, t => t.LocalFileSystem.DirectoryPath = Path.Combine(folder.Path, "store"));
        var source = StorageTestKit.RandomFile(folder.Path, "db.bak", 2_500_000);

        var upload = await provider.UploadAsync(new StorageUploadRequest(target, source, "db/2024/db.bak"));
        // Uploading the same key a second time must fail, so an existing copy is not replaced.
        var again = await provider.UploadAsync(new StorageUploadRequest(target, source, "db/2024/db.bak"));
        // A null prefix lists everything, like an empty one.
        var all = await provider.ListAsync(new StorageListRequest(target, null));
        // A prefix that matches nothing gives an empty list.
        var other = await provider.ListAsync(new StorageListRequest(target, "files/"));
        var download = await provider.DownloadAsync(new StorageDownloadRequest(target, "db/2024/db.bak", folder.File("out/db.bak")));
        var delete = await provider.DeleteAsync(new StorageDeleteRequest(target, "db/2024/db.bak"));

        Assert.True(upload.Succeeded, upload.Message);
        Assert.False(again.Succeeded);
        Assert.Equal("db/2024/db.bak", Assert.Single(all).ObjectKey);
        Assert.Empty(other);
        Assert.True(download.Succeeded, download.Message);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(folder.File("out/db.bak")));
        Assert.True(delete.Succeeded);
        Assert.Empty(await provider.ListAsync(new StorageListRequest(target)));
        // After delete no resumable-upload checkpoint is left for this target and key.
        Assert.Null(await kit.UploadState.FindAsync(target.Id, "db/2024/db.bak"));
    }

    [Fact]
    public async Task Chunked_copy_resumes_from_a_checkpointed_part_file()
    {
        using var folder = new TempFolder();
        var kit = new StorageTestKit(folder.Path);
        var provider = kit.Resolver.Resolve(StorageProviderKind.LocalFileSystem);
        var target = StorageTestKit.Target(StorageProviderKind.LocalFileSystem, t => t.LocalFileSystem.DirectoryPath = Path.Combine(folder.Path, "store"));
        // A 3 MiB source, so the one MiB already copied is a third of it.
        var source = StorageTestKit.RandomFile(folder.Path, "big.bak", 3 * 1024 * 1024);
        // An earlier attempt left the first MiB in the part file and its checkpoint.
        var info = new FileInfo(source);
        Directory.CreateDirectory(Path.Combine(folder.Path, "store"));
        // The part file sits beside the final name with a .part suffix and holds the source's
        // first MiB.
        File.WriteAllBytes(Path.Combine(folder.Path, "store", "big.bak.part"), File.ReadAllBytes(source)[..(1024 * 1024)]);
        // The checkpoint records the source length and last write time as they are now, with the 1
        // MiB offset already written.
        await kit.UploadState.SaveAsync(new ResumableUploadCheckpoint(
            StorageProviderKind.LocalFileSystem, target.Id, "big.bak", source, info.Length, info.LastWriteTimeUtc,
            1024 * 1024, new Dictionary<string, string>(), DateTimeOffset.UtcNow, DateTimeOffset.UtcNow));
        var reports = new List<double>();

        var upload = await provider.UploadAsync(new StorageUploadRequest(target, source, "big.bak", Progress: new StorageTestKit.SyncProgress(reports.Add)));

        Assert.True(upload.Succeeded, upload.Message);
        // Reports come after the second and third MiB of 3 MiB, so 2/3 then 1; there is none at
        // 1/3 because that MiB came from the part file.
        Assert.Equal([2d / 3, 1d], reports);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(folder.Path, "store", "big.bak")));
    }

    [Fact]
    public async Task Chunked_copy_of_a_source_that_shrinks_meanwhile_fails_and_puts_no_copy_in_place()
    {
        using var folder = new TempFolder();
        var kit = new StorageTestKit(folder.Path);
        var provider = kit.Resolver.Resolve(StorageProviderKind.LocalFileSystem);
        var target = StorageTestKit.Target(StorageProviderKind.LocalFileSystem, t => t.LocalFileSystem.DirectoryPath = Path.Combine(folder.Path, "store"));
        var source = StorageTestKit.RandomFile(folder.Path, "big.bak", 3 * 1024 * 1024);
        // Once the first MiB is copied, another writer cuts the file down to that MiB.
        var progress = new StorageTestKit.SyncProgress(_ =>
        {
            // FileShare.ReadWrite lets this writer open the source alongside other open handles;
            // cutting it to one MiB leaves the copy short of the expected length.
            using var writer = new FileStream(source, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            writer.SetLength(1024 * 1024);
        });

        // The shortened source must end in IOException, and no file may be left under the final
        // name.
        await Assert.ThrowsAsync<IOException>(() => provider.UploadAsync(new StorageUploadRequest(target, source, "big.bak", Progress: progress)));
        Assert.False(File.Exists(Path.Combine(folder.Path, "store", "big.bak")));
    }

    [Fact]
    public async Task Write_protection_where_asked_makes_the_copy_read_only()
    {
        using var folder = new TempFolder();
        var provider = new StorageTestKit(folder.Path).Resolver.Resolve(StorageProviderKind.LocalFileSystem);
        var target = StorageTestKit.Target(StorageProviderKind.LocalFileSystem, t =>
        {
            t.LocalFileSystem.DirectoryPath = Path.Combine(folder.Path, "store");
            // Write-once mode asks for the read-only attribute; the second target below keeps the
            // default mode.
            t.ImmutabilityMode = StorageImmutabilityMode.WriteOnceReadMany;
        });

        var upload = await provider.UploadAsync(new StorageUploadRequest(target, folder.File("a.txt", "yedek"), "a.txt"));
        var plain = await provider.UploadAsync(new StorageUploadRequest(
            StorageTestKit.Target(StorageProviderKind.LocalFileSystem, t => t.LocalFileSystem.DirectoryPath = Path.Combine(folder.Path, "store")),
            folder.File("b.txt", "yedek"),
            "b.txt"));

        Assert.True(upload.Succeeded, upload.Message);
        Assert.True(File.GetAttributes(Path.Combine(folder.Path, "store", "a.txt")).HasFlag(FileAttributes.ReadOnly));
        Assert.False(File.GetAttributes(Path.Combine(folder.Path, "store", "b.txt")).HasFlag(FileAttributes.ReadOnly));
        // Without NTFS ACLs the upload still succeeds and says what could not be applied.
        Assert.Equal(!OperatingSystem.IsWindows(), upload.Message.Contains("(Not: yazma koruması uygulanamadı", StringComparison.Ordinal));
        // A target without write-once mode gets no note in its message.
        Assert.DoesNotContain("(Not:", plain.Message, StringComparison.Ordinal);
    }

    [Fact]
    public async Task Resolver_gives_each_of_the_16_kinds_its_registered_provider_and_throws_for_an_unknown_kind()
    {
        using var folder = new TempFolder();
        // Uses the real service registrations, so each enum value must have a provider registered.
        await using var host = BackupInfrastructureHost.Create(folder);
        var resolver = host.Get<IStorageProviderResolver>();

        foreach (var kind in Enum.GetValues<StorageProviderKind>())
        {
            // Each resolved provider reports the kind it was resolved for.
            Assert.Equal(kind, resolver.Resolve(kind).Provider);
        }

        // This kind's provider also supports server-side copy.
        Assert.IsAssignableFrom<IServerSideCopyStorageProvider>(resolver.Resolve(StorageProviderKind.CalritixMinio));
        // A value outside the enum throws instead of resolving to some provider.
        Assert.Throws<InvalidOperationException>(() => resolver.Resolve((StorageProviderKind)99));
    }
}
