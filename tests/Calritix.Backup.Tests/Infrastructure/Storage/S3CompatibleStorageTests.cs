/*
 * Exercises the S3-compatible storage provider end to end against a local S3 server. Each test
 * creates fresh buckets through a raw AmazonS3Client, builds targets with object lock off and
 * path-style addressing, and gets the provider from StorageTestKit's resolver. The first test
 * takes one object through upload, prefix-scoped listing, download, server-side copy into a
 * platform-managed target, and deletion. The second cancels a multipart upload after its first
 * part and resumes it from the saved state. The last checks how a bad key, an unreachable endpoint
 * and an empty endpoint fail: thrown exceptions for connection tests and listing, a failed result
 * for upload.
 */
using Amazon.Runtime;
using Amazon.S3;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;
using Calritix.Backup.Tests.Shared;

namespace Calritix.Backup.Tests.Infrastructure.Storage;

/// <summary>
/// Against s3rver on 127.0.0.1:14568 (tests/servers.sh). s3rver has no object lock, so these
/// targets turn it off; path-style addressing is what lets a bucket sit behind 127.0.0.1.
/// </summary>
public sealed class S3CompatibleStorageTests
{
    /// <summary>
    /// Gives each test its own empty bucket, so objects from other tests or earlier runs never show
    /// up in a listing. The client signs for us-east-1 and uses path style, the same settings the
    /// provider targets get.
    /// </summary>
    private static async Task<string> NewBucketAsync()
    {
        // Format "N" gives 32 hex digits with no hyphens, and the slice keeps 12. The name is
        // therefore "calritix-" plus 12 lowercase hex characters, 21 characters in all, which is
        // within S3 bucket naming rules.
        var bucket = "calritix-" + Guid.NewGuid().ToString("N")[..12];
        using var client = new AmazonS3Client(
            new BasicAWSCredentials(TestServers.S3AccessKey, TestServers.S3SecretKey),
            new AmazonS3Config { ServiceURL = TestServers.S3ServiceUrl, ForcePathStyle = true, AuthenticationRegion = "us-east-1" });
        await client.PutBucketAsync(bucket);
        return bucket;
    }

    /// <summary>
    /// Starts from StorageTestKit.Target, which already sets 1 MB parts, zero retries and a
    /// 30-second timeout, and then points the target at one bucket. The serviceUrl and accessKey
    /// parameters let the failure test swap in a bad endpoint or key while the secret key stays
    /// valid.
    /// </summary>
    private static StorageTargetOptions Target(StorageProviderKind kind, string bucket, string serviceUrl = TestServers.S3ServiceUrl, string accessKey = TestServers.S3AccessKey)
        => StorageTestKit.Target(kind, t =>
        {
            t.S3Compatible.ServiceUrl = serviceUrl;
            t.S3Compatible.BucketName = bucket;
            t.S3Compatible.AccessKeyId = accessKey;
            t.S3Compatible.SecretAccessKey = TestServers.S3SecretKey;
            t.S3Compatible.ImmutabilityMode = StorageImmutabilityMode.Disabled;
            t.S3Compatible.ForcePathStyle = true;
        });

    [Fact]
    public async Task S3_upload_list_download_server_side_copy_delete()
    {
        using var folder = new TempFolder();
        // The platform target names only its bucket: endpoint and keys come from the provisioning
        // storage settings.
        var kit = new StorageTestKit(folder.Path, new ProvisioningStorageSettings(
            true, "", "127.0.0.1:14568", TestServers.S3AccessKey, TestServers.S3SecretKey, false, 100, 64, 2));
        // The generic target's keys get the "musteri" prefix, so the listing at the end reports
        // "musteri/db/db.bak" rather than "db/db.bak".
        var source = Target(StorageProviderKind.GenericS3Compatible, await NewBucketAsync());
        source.S3Compatible.Prefix = "musteri";
        var platform = StorageTestKit.Target(StorageProviderKind.CalritixMinio, t =>
        {
            t.IsPlatformManaged = true;
            // The configure callback is a synchronous Action and cannot await NewBucketAsync. The
            // bucket name is therefore blanked here and filled in on the next statement, once the
            // bucket exists.
            t.S3Compatible.BucketName = "";
            t.S3Compatible.ImmutabilityMode = StorageImmutabilityMode.Disabled;
        });
        platform.S3Compatible.BucketName = await NewBucketAsync();
        var provider = kit.Resolver.Resolve(StorageProviderKind.GenericS3Compatible);
        var platformProvider = kit.Resolver.Resolve(StorageProviderKind.CalritixMinio);
        // The file is 300,000 random bytes, smaller than the 1 MB part size the kit's targets
        // start with. The bytes are random so the byte-for-byte check after download means
        // something.
        var file = StorageTestKit.RandomFile(folder.Path, "db.bak", 300_000);

        // TestAsync reports failure by throwing, as the last test shows, so simply reaching the
        // next line means the connection works.
        await provider.TestAsync(source);
        // A folder beside the prefix whose name starts the same way stays out of the listing.
        var sibling = Target(StorageProviderKind.GenericS3Compatible, source.S3Compatible.BucketName);
        sibling.S3Compatible.Prefix = "musteri-eski";
        // This object lands under "musteri-eski/db/db.bak". A plain string prefix match on
        // "musteri" would also catch it, so Assert.Single at the end shows that listing stops at
        // the "musteri/" folder.
        await provider.UploadAsync(new StorageUploadRequest(sibling, file, "db/db.bak"));
        var upload = await provider.UploadAsync(new StorageUploadRequest(source, file, "db/db.bak"));
        // The test expects a second upload to an existing key to come back unsucceeded. The first
        // object stays in place for the download and copy that follow.
        var again = await provider.UploadAsync(new StorageUploadRequest(source, file, "db/db.bak"));
        // A null second argument asks for everything under the target's own prefix.
        var listed = await provider.ListAsync(new StorageListRequest(source, null));
        var download = await provider.DownloadAsync(new StorageDownloadRequest(source, "db/db.bak", folder.File("out/db.bak")));
        // Only the platform provider is required to implement server-side copy. It copies from the
        // generic source bucket into the platform bucket under "kopya/db.bak".
        var copier = Assert.IsAssignableFrom<IServerSideCopyStorageProvider>(platformProvider);
        var sameServer = copier.SupportsServerSideCopy(source, platform);
        var copy = await copier.CopyAsync(new StorageCopyRequest(source, "db/db.bak", platform, "kopya/db.bak"));
        var copied = await platformProvider.ListAsync(new StorageListRequest(platform, "kopya/"));
        var delete = await provider.DeleteAsync(new StorageDeleteRequest(source, "db/db.bak"));
        // Downloading a key that was just deleted is expected to return an unsucceeded result
        // rather than throw.
        var missing = await provider.DownloadAsync(new StorageDownloadRequest(source, "db/db.bak", folder.File("out/yok.bak")));

        Assert.True(upload.Succeeded, upload.Message);
        Assert.False(again.Succeeded);
        // Assert.Single fails if the sibling folder's object leaked into the listing. The tuple
        // compares the full key and the 300,000-byte size in one assertion.
        Assert.Equal(("musteri/db/db.bak", 300_000L), (Assert.Single(listed).ObjectKey, listed.Single().SizeBytes));
        Assert.True(download.Succeeded, download.Message);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(folder.File("out/db.bak")));
        Assert.True(sameServer);
        Assert.True(copy.Succeeded, copy.Message);
        Assert.Equal(300_000L, Assert.Single(copied).SizeBytes);
        Assert.True(delete.Succeeded, delete.Message);
        Assert.Empty(await provider.ListAsync(new StorageListRequest(source)));
        Assert.False(missing.Succeeded);
        // A target on another host and port is expected not to qualify for server-side copy. This
        // is the counterpart of the platform target on the same local server, which does qualify.
        Assert.False(copier.SupportsServerSideCopy(source, Target(StorageProviderKind.CalritixMinio, "b", "http://127.0.0.2:9000")));
    }

    [Fact]
    public async Task Interrupted_multipart_upload_continues_from_the_saved_parts()
    {
        using var folder = new TempFolder();
        var kit = new StorageTestKit(folder.Path);
        var provider = kit.Resolver.Resolve(StorageProviderKind.GenericS3Compatible);
        var target = Target(StorageProviderKind.GenericS3Compatible, await NewBucketAsync());
        // With 5 MB parts, the smallest size S3 allows for any part but the last, the 11 MB file
        // splits into 5 + 5 + 1 MB, which is the "3 parts" checked below. A parallelism of 1 means
        // exactly one part finishes before the cancel takes effect.
        target.Transfer.MultipartSizeMegabytes = 5;
        target.Transfer.MaxParallelism = 1;
        var file = StorageTestKit.RandomFile(folder.Path, "big.bak", 11 * 1024 * 1024);
        using var interrupt = new CancellationTokenSource();

        // The progress callback cancels on its first report, which comes after part 1 is stored.
        // ThrowsAnyAsync also accepts TaskCanceledException, since the cancel may surface as that
        // subclass.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => provider.UploadAsync(
            new StorageUploadRequest(target, file, "big.bak", Progress: new StorageTestKit.SyncProgress(_ => interrupt.Cancel())),
            interrupt.Token));
        // The saved state is looked up by target id and object key, the same pair the resumed
        // upload uses.
        var saved = await kit.UploadState.FindAsync(target.Id, "big.bak");
        var reports = new List<double>();
        var resumed = await provider.UploadAsync(new StorageUploadRequest(target, file, "big.bak", Progress: new StorageTestKit.SyncProgress(reports.Add)));

        Assert.NotNull(saved);
        Assert.Equal(5L * 1024 * 1024, saved.BytesCompleted);
        Assert.Contains("part:1", saved.ProviderState.Keys);
        Assert.True(resumed.Succeeded, resumed.Message);
        Assert.Contains("3 parts", resumed.Message, StringComparison.Ordinal);
        // The resumed upload's first report already counts the saved part: 5 of 11 MB, about
        // 0.454545. The reports for 10/11 and 11/11 follow, three in all.
        Assert.Equal(5d / 11, reports[0], 6);
        Assert.Equal(3, reports.Count);
        // Once the resumed upload succeeds, its saved state is expected to be gone.
        Assert.Null(await kit.UploadState.FindAsync(target.Id, "big.bak"));
        var download = await provider.DownloadAsync(new StorageDownloadRequest(target, "big.bak", folder.File("out/big.bak")));
        Assert.True(download.Succeeded, download.Message);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(folder.File("out/big.bak")));
    }

    [Fact]
    public async Task Bad_key_or_endpoint_gives_the_connection_test_failure()
    {
        using var folder = new TempFolder();
        var provider = new StorageTestKit(folder.Path).Resolver.Resolve(StorageProviderKind.GenericS3Compatible);
        var bucket = await NewBucketAsync();
        // s3rver does not check version-4 signatures, so the bad key is an unknown access key id.
        var badKey = Target(StorageProviderKind.GenericS3Compatible, bucket, accessKey: "YANLIS");
        // Nothing listens on port 1, so this target fails at connection time rather than at
        // authentication.
        var badEndpoint = Target(StorageProviderKind.GenericS3Compatible, bucket, serviceUrl: "http://127.0.0.1:1");

        var keyFailure = await Assert.ThrowsAsync<InvalidOperationException>(() => provider.TestAsync(badKey));
        var endpointFailure = await Assert.ThrowsAsync<InvalidOperationException>(() => provider.TestAsync(badEndpoint));
        // Unlike TestAsync, an upload reports the unreachable endpoint as an unsucceeded result
        // instead of throwing.
        var upload = await provider.UploadAsync(new StorageUploadRequest(badEndpoint, folder.File("a.bak", "x"), "a.bak"));

        Assert.StartsWith("S3 uyumlu depolama bağlantı testi başarısız oldu", keyFailure.Message, StringComparison.Ordinal);
        Assert.StartsWith("S3 uyumlu depolama bağlantı testi başarısız oldu", endpointFailure.Message, StringComparison.Ordinal);
        Assert.False(upload.Succeeded);
        // A provider that needs an endpoint refuses a target without one.
        await Assert.ThrowsAsync<InvalidOperationException>(() => provider.ListAsync(
            new StorageListRequest(Target(StorageProviderKind.GenericS3Compatible, bucket, serviceUrl: ""))));
    }
}
