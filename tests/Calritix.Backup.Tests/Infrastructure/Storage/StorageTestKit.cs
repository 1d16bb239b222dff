/*
 * Assembles the storage providers tests resolve by kind. One file-backed resumable-upload store,
 * kept under the caller's folder, is handed to every provider. Ten S3-family kinds each get their
 * own S3CompatibleStorageProvider, which shares a stub provisioning reader that returns only the
 * storage settings passed in. Static helpers build targets with small transfer settings and write
 * random files, and SyncProgress delivers progress reports inline.
 */
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Infrastructure.Storage;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Tests.Infrastructure.Storage;

/// <summary>
/// The storage providers as InfrastructureServiceCollectionExtensions registers them, behind the
/// resolver, with the resumable-upload state in a test folder.
/// </summary>
internal sealed class StorageTestKit
{
    /// <summary>
    /// Callers that use no platform-managed target leave provisioningStorage null, so the stub
    /// reports no storage settings.
    /// </summary>
    public StorageTestKit(string stateFolder, ProvisioningStorageSettings? provisioningStorage = null)
    {
        // State files go under stateFolder/resumable-uploads, so they disappear with the test's
        // temporary folder. Tests can also inspect them through UploadState.
        UploadState = new FileResumableUploadStateStore(Options.Create(
            new FileResumableUploadStateStoreOptions { DirectoryPath = Path.Combine(stateFolder, "resumable-uploads") }));
        var provisioning = new Provisioning(provisioningStorage);
        StorageProviderKind[] s3Kinds =
        [
            StorageProviderKind.AwsS3, StorageProviderKind.Wasabi, StorageProviderKind.CloudflareR2,
            StorageProviderKind.DigitalOceanSpaces, StorageProviderKind.GenericS3Compatible,
            StorageProviderKind.IbmCloudObjectStorage, StorageProviderKind.BackblazeB2, StorageProviderKind.CalritixMinio,
            StorageProviderKind.OracleCloudObjectStorage, StorageProviderKind.GoogleCloudStorage,
        ];
#pragma warning disable CA1416 // the network share provider is registered on every platform
        // Every provider gets the same UploadState instance. What any provider saves is therefore
        // visible through the kit's UploadState property.
        List<IStorageProvider> providers =
        [
            new LocalFileSystemStorageProvider(UploadState),
            new NetworkShareStorageProvider(UploadState),
            .. s3Kinds.Select(kind => new S3CompatibleStorageProvider(kind, provisioning, UploadState)),
            new AzureBlobStorageProvider(UploadState),
            new GoogleDriveStorageProvider(UploadState),
            new OneDriveStorageProvider(StorageProviderKind.OneDriveBusiness, UploadState),
            new OneDriveStorageProvider(StorageProviderKind.OneDrivePersonal, UploadState),
        ];
#pragma warning restore CA1416
        Resolver = new StorageProviderResolver(providers);
    }

    public IResumableUploadState UploadState { get; }

    public IStorageProviderResolver Resolver { get; }

    /// <summary>
    /// Name, provider kind and transfer defaults are set before configure runs, so a test can
    /// override any of them. The interrupted-upload test, for example, changes the part size
    /// afterwards.
    /// </summary>
    public static StorageTargetOptions Target(StorageProviderKind kind, Action<StorageTargetOptions> configure)
    {
        var target = new StorageTargetOptions
        {
            Name = kind.ToString(),
            Provider = kind,
            Transfer = new TransferOptions { MultipartSizeMegabytes = 1, RetryCount = 0, TimeoutSeconds = 30 },
        };
        configure(target);
        return target;
    }

    /// <summary>
    /// Random contents make each file unique per run, so a download comparison cannot pass against
    /// stale data.
    /// </summary>
    public static string RandomFile(string folder, string name, int length)
    {
        var bytes = new byte[length];
        Random.Shared.NextBytes(bytes);
        var path = Path.Combine(folder, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>Reports on the calling thread, so a test sees every value in order.</summary>
    public sealed class SyncProgress(Action<double> onReport) : IProgress<double>
    {
        /// <summary>
        /// Calls the callback directly. Progress&lt;T&gt; instead posts each report through the
        /// captured synchronization context or the thread pool, so its reports could arrive after
        /// the awaited call returns, or out of order.
        /// </summary>
        public void Report(double value) => onReport(value);
    }

    /// <summary>
    /// Stub reader that exposes only the storage settings. Every other section reads as null, and
    /// Diagnose throws, so any call to it fails the test.
    /// </summary>
    private sealed class Provisioning(ProvisioningStorageSettings? storage) : IProvisioningSettingsReader
    {
        public ProvisioningStorageSettings? TryReadStorageSettings() => storage;

        public ProvisioningEmailSettings? TryReadEmailSettings() => null;

        public ProvisioningDiagnosticsResult Diagnose() => throw new NotSupportedException();

        public ProvisioningGeneralSettings? TryReadGeneralSettings() => null;

        public ProvisioningSmsSettings? TryReadSmsSettings() => null;

        public ProvisioningWhatsAppSettings? TryReadWhatsAppSettings() => null;
    }
}
