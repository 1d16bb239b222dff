/*
 * Runs the legacy bucket migration end to end between two buckets on the local S3 server, using
 * the real S3 provider through StorageTestKit's resolver. The source bucket is seeded with
 * legacy-layout objects and scanned into backup details. Each detail is given a tenant-layout key,
 * and the service then copies the objects and uploads encrypted run catalogs and a configuration
 * snapshot. A second pass over the same items checks that nothing is copied again and nothing
 * fails. A local callback records each item's outcome across both passes.
 */
using System.Text.Json;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.History;
using Calritix.Platform.Common.Activation;
using Calritix.Backup.Migrator.Migration;
using Calritix.Backup.Tests.Infrastructure.Storage;
using Calritix.Backup.Tests.Shared;

namespace Calritix.Backup.Tests.Migrator;

/// <summary>
/// A legacy bucket and a tenant bucket on s3rver (127.0.0.1:14568), reached through the real S3
/// provider behind the resolver.
/// </summary>
public sealed class LegacyBucketMigrationTests
{
    private static AmazonS3Client Client() => new(
        new BasicAWSCredentials(TestServers.S3AccessKey, TestServers.S3SecretKey),
        new AmazonS3Config { ServiceURL = TestServers.S3ServiceUrl, ForcePathStyle = true, AuthenticationRegion = "us-east-1" });

    /// <summary>
    /// The connection carries the endpoint as host:port without a scheme, next to the bucket and
    /// keys.
    /// </summary>
    private static async Task<MigrationTargetConnection> NewBucketAsync(AmazonS3Client client)
    {
        var bucket = "calritix-" + Guid.NewGuid().ToString("N")[..12];
        await client.PutBucketAsync(bucket);
        return new MigrationTargetConnection("127.0.0.1:14568", bucket, TestServers.S3AccessKey, TestServers.S3SecretKey, false);
    }

    private static Task PutAsync(AmazonS3Client client, string bucket, string key, string content) =>
        client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, ContentBody = content, UseChunkEncoding = false });

    [Fact]
    public async Task A_scanned_legacy_bucket_is_copied_into_the_tenant_layout_with_catalogs_and_a_second_run_skips_it_without_failures()
    {
        using var client = Client();
        using var folder = new TempFolder();
        var source = await NewBucketAsync(client);
        var destination = await NewBucketAsync(client);
        var runId = Guid.NewGuid();
        // 64 copies of 'a' has the shape of a hex SHA-256 digest. The sidecar line below uses the
        // "hash, two spaces, file name" layout.
        var sha = new string('a', 64);
        // The timestamp in the name, 20240506_023000, is expected to become a start time of
        // 2024-05-06 02:30, and the sidecar's hash is attached to this detail.
        await PutAsync(client, source.BucketName, "mssql-databases/Muhasebe/Muhasebe_20240506_023000.bak", "muhasebe");
        await PutAsync(client, source.BucketName, "mssql-databases/Muhasebe/Muhasebe_20240506_023000.bak.sha256", sha + "  Muhasebe_20240506_023000.bak\n");
        // Here the run id comes from the folder above the file, and the name's 2024-05-05_22-00-00
        // is expected to give 22:00 on 2024-05-05.
        await PutAsync(client, source.BucketName, $"mssql-databases/Stok/{runId}/Stok_2024-05-05_22-00-00.bak", "stok");
        // The scan is expected to give exactly one warning, and only the two .bak files become
        // details.
        await PutAsync(client, source.BucketName, "mssql-databases/okubeni.txt", "?");
        var service = new LegacyBackupMigrationService(new StorageTestKit(folder.Path).Resolver);

        var (details, warnings) = await LegacyRawBucketScanner.ScanAsync(service, source, CancellationToken.None);

        Assert.Single(warnings);
        Assert.Equal(["Muhasebe|Muhasebe_20240506_023000.bak|2024-05-06 02:30|" + sha, "Stok|Stok_2024-05-05_22-00-00.bak|2024-05-05 22:00|"],
            details.Select(d => $"{d.DatabaseName}|{d.FileName}|{d.StartedAt:yyyy-MM-dd HH:mm}|{d.Sha256}"));
        Assert.Equal(runId.ToString(), details[1].RunId);

        var (tenant, subscription, machine) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        // Each item pairs a scanned detail with the key it should have in the tenant layout.
        var items = details.Select(d => new LegacyMigrationItem(
            d, LegacyObjectKeyBuilder.BuildNewObjectKey(tenant.ToString(), subscription.ToString(), machine.ToString(), d))).ToList();
        var outcomes = new List<LegacyMigrationItemOutcome>();
        // Collects outcomes from both copy passes into one list, which the last assertion checks
        // in order.
        Task Report(int total, int done, string key, LegacyMigrationItemOutcome outcome)
        {
            outcomes.Add(outcome);
            return Task.CompletedTask;
        }

        Assert.True(service.CanUseServerSideCopy(source, destination));
        var first = await service.CopyObjectsAsync(items, source, destination, Report, CancellationToken.None);
        var catalog = await service.UploadCatalogAsync(items, destination, tenant, subscription, machine, "client-api-key", CancellationToken.None);
        Assert.True(await service.UploadBackupConfigurationAsync(new BackupConfiguration(), destination, tenant, subscription, machine, "client-api-key", CancellationToken.None));

        // The tuple is Total, Copied, Skipped, Failed and ServerSideCopied. Both objects are new
        // to the destination and the buckets share a server, so both count as copied and as copied
        // server-side.
        Assert.Equal((2, 2, 0, 0, 2), (first.Total, first.Copied, first.Skipped, first.Failed, first.ServerSideCopied));
        Assert.Equal((2, 2, 0), (catalog.TotalRuns, catalog.Uploaded, catalog.Failed));
        // The Stok object holds the four bytes "stok", which also gives the catalog's backup size
        // of 4 below.
        using (var copied = await client.GetObjectAsync(destination.BucketName, items[1].NewObjectKey))
        using (var reader = new StreamReader(copied.ResponseStream))
        {
            Assert.Equal("stok", await reader.ReadToEndAsync());
        }

        // The catalog key is built from the run id taken from the Stok object's folder.
        var catalogKey = LegacyObjectKeyBuilder.BuildCatalogObjectKey(tenant.ToString(), subscription.ToString(), machine.ToString(), runId.ToString());
        using (var envelope = await client.GetObjectAsync(destination.BucketName, catalogKey))
        using (var bytes = new MemoryStream())
        {
            await envelope.ResponseStream.CopyToAsync(bytes);
            // The envelope is decrypted with the API key and tenant that were passed to
            // UploadCatalogAsync.
            var json = TenantScopedCloudEnvelope.Decrypt("BackupRunHistoryCatalog.v1", "client-api-key", tenant, bytes.ToArray());
            // Web defaults read camelCase property names without regard to case.
            var run = JsonSerializer.Deserialize<BackupRunHistoryItem>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
            Assert.Equal((BackupRunStatus.Succeeded, "Stok", 4L), (run.Status, run.DatabaseName, run.BackupSizeBytes));
            Assert.Equal(items[1].NewObjectKey, Assert.Single(run.TargetResults).ObjectKey);
        }

        var second = await service.CopyObjectsAsync(items, source, destination, Report, CancellationToken.None);
        var catalogAgain = await service.UploadCatalogAsync(items, destination, tenant, subscription, machine, "client-api-key", CancellationToken.None);
        Assert.True(await service.UploadBackupConfigurationAsync(new BackupConfiguration(), destination, tenant, subscription, machine, "client-api-key", CancellationToken.None));

        // Both objects already exist at their new keys, so the second pass skips them. The
        // catalogs are still uploaded again: two runs, both uploaded.
        Assert.Equal((0, 2, 0), (second.Copied, second.Skipped, second.Failed));
        Assert.Equal((2, 2, 0), (catalogAgain.TotalRuns, catalogAgain.Uploaded, catalogAgain.Failed));
        Assert.Equal(
            [LegacyMigrationItemOutcome.ServerSideCopied, LegacyMigrationItemOutcome.ServerSideCopied, LegacyMigrationItemOutcome.Skipped, LegacyMigrationItemOutcome.Skipped],
            outcomes);
    }
}
