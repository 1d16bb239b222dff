/*
 * Runs the Azure Blob Storage provider against a local Azurite emulator reached through a
 * connection string. A helper creates a fresh, uniquely named container for each target, so tests
 * do not see each other's blobs. The first test goes through connection test, upload, listing,
 * download and delete under a blob prefix. The second shows that a bad account key and a missing
 * container fail the connection test with distinct messages, while an upload with the bad key
 * reports failure in its result.
 */
using Azure.Storage.Blobs;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;
using Calritix.Backup.Tests.Shared;

namespace Calritix.Backup.Tests.Infrastructure.Storage;

/// <summary>Against Azurite on 127.0.0.1:10000 (tests/servers.sh).</summary>
public sealed class AzureBlobStorageTests
{
    /// <summary>
    /// The container is always created with the good connection string, even when the target gets
    /// another one, so a bad-key target still points at a container that exists.
    /// </summary>
    private static async Task<StorageTargetOptions> NewContainerTargetAsync(string connectionString = TestServers.AzuriteConnectionString)
    {
        // A GUID in N format adds only lower-case hex with no hyphens, which fits container
        // naming.
        var container = "calritix-" + Guid.NewGuid().ToString("N");
        await new BlobServiceClient(TestServers.AzuriteConnectionString).CreateBlobContainerAsync(container);
        return StorageTestKit.Target(StorageProviderKind.AzureBlobStorage, t =>
        {
            t.AzureBlobStorage.ConnectionString = connectionString;
            t.AzureBlobStorage.ContainerName = container;
            // Object keys the provider writes and lists sit under this prefix, as the listed key
            // checked below shows.
            t.AzureBlobStorage.BlobPrefix = "yedekler";
        });
    }

    [Fact]
    public async Task Azure_blob_upload_list_download_delete_through_a_connection_string()
    {
        using var folder = new TempFolder();
        var provider = new StorageTestKit(folder.Path).Resolver.Resolve(StorageProviderKind.AzureBlobStorage);
        // The target keeps the default immutability mode (an unlocked policy), which Azurite does
        // not implement: the upload still succeeds, with a note.
        var target = await NewContainerTargetAsync();
        // 2,500,000 bytes of random data, compared byte for byte after download.
        var source = StorageTestKit.RandomFile(folder.Path, "db.bak", 2_500_000);

        await provider.TestAsync(target);
        // A folder beside the prefix whose name starts the same way stays out of the listing.
        await new BlobServiceClient(TestServers.AzuriteConnectionString).GetBlobContainerClient(target.AzureBlobStorage.ContainerName)
            .UploadBlobAsync("yedekler-eski/db.bak", BinaryData.FromString("komşu"));
        var upload = await provider.UploadAsync(new StorageUploadRequest(target, source, "db/db.bak"));
        // Listing returns the full key with the prefix, not the relative key passed to upload, and
        // only the one uploaded blob.
        var listed = await provider.ListAsync(new StorageListRequest(target, null));
        var download = await provider.DownloadAsync(new StorageDownloadRequest(target, "db/db.bak", folder.File("out/db.bak")));
        var delete = await provider.DeleteAsync(new StorageDeleteRequest(target, "db/db.bak"));

        Assert.Equal(StorageImmutabilityMode.Unlocked, target.ImmutabilityMode);
        Assert.True(upload.Succeeded, upload.Message);
        Assert.Contains("değişmezlik ilkesi uygulanamadı", upload.Message, StringComparison.Ordinal);
        var blob = Assert.Single(listed);
        Assert.Equal(("yedekler/db/db.bak", 2_500_000L), (blob.ObjectKey, blob.SizeBytes));
        Assert.True(download.Succeeded, download.Message);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(folder.File("out/db.bak")));
        Assert.True(delete.Succeeded, delete.Message);
        // After delete the listing is empty, and the neighbouring blob still does not show up.
        Assert.Empty(await provider.ListAsync(new StorageListRequest(target)));
    }

    [Fact]
    public async Task Azure_connection_test_fails_for_a_bad_key_or_a_missing_container()
    {
        using var folder = new TempFolder();
        var provider = new StorageTestKit(folder.Path).Resolver.Resolve(StorageProviderKind.AzureBlobStorage);
        // Replacing the start of the account key keeps the connection string well formed but makes
        // requests fail authentication.
        var badKey = await NewContainerTargetAsync(TestServers.AzuriteConnectionString.Replace("AccountKey=Eby8", "AccountKey=AAAA", StringComparison.Ordinal));
        var missing = await NewContainerTargetAsync();
        // The container was created, then the target is pointed at another unique name that was
        // never created.
        missing.AzureBlobStorage.ContainerName = "yok-" + Guid.NewGuid().ToString("N");

        var keyFailure = await Assert.ThrowsAsync<InvalidOperationException>(() => provider.TestAsync(badKey));
        var containerFailure = await Assert.ThrowsAsync<InvalidOperationException>(() => provider.TestAsync(missing));
        // The upload reports failure through its result rather than throwing.
        var upload = await provider.UploadAsync(new StorageUploadRequest(badKey, folder.File("a.bak", "x"), "a.bak"));

        Assert.StartsWith("Azure Blob Storage connection test failed", keyFailure.Message, StringComparison.Ordinal);
        Assert.StartsWith("Azure Blob container was not found", containerFailure.Message, StringComparison.Ordinal);
        Assert.False(upload.Succeeded);
    }
}
