/*
 * Stores backup files on a Windows UNC share, following the same steps as the local-directory
 * provider but opening a NetworkShareConnection around every operation so the share is reached
 * with the configured account. Each public method connects, resolves the object key under the
 * share root with the same outside-root check, does its file work through ordinary System.IO
 * calls, and drops its connection when the using scope ends. UploadAsync runs TestAsync first,
 * then opens its own connection for the chunked upload and the optional write protection.
 * NetworkShareConnection adds the share through WNetAddConnection2 and cancels it on Dispose only
 * when it created it.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Infrastructure.Storage;

[SupportedOSPlatform("windows")]
public sealed class NetworkShareStorageProvider(IResumableUploadState resumableUploadState) : IStorageProvider
{
    public StorageProviderKind Provider => StorageProviderKind.NetworkShare;

    public Task TestAsync(StorageTargetOptions target, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(target);
        // The connection must be in place before any file call, since the directory checks below
        // reach the share with its credentials.
        using var connection = NetworkShareConnection.Connect(target.NetworkShare);

        var path = ResolveDirectoryPath(target);
        // Unlike the local provider, the folder is always created here; no option skips this step.
        Directory.CreateDirectory(path);
        if (!Directory.Exists(path))
        {
            throw new DirectoryNotFoundException($"Network share directory was not found: {path}");
        }

        // Paylaşım görülebilse bile yazma izni yoksa yedekleme dosyası yazılamaz; bu yüzden
        // küçük bir deneme dosyası yazılıp silinerek yazma izni önceden doğrulanır.
        var probePath = Path.Combine(path, $".calritix-backup-test-{Guid.NewGuid():N}.tmp");
        try
        {
            File.WriteAllBytes(probePath, []);
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException or IOException)
        {
            throw new InvalidOperationException("Paylaşım görülebiliyor ama yazma testi başarısız oldu: " + path + ". Bu paylaşıma yazma izniniz olduğundan emin olun.", exception);
        }
        finally
        {
            try
            {
                // Cleanup failures are ignored so an undeletable probe does not mask the
                // write-test result.
                if (File.Exists(probePath))
                {
                    File.Delete(probePath);
                }
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
            }
        }
        return Task.CompletedTask;
    }

    public async Task<StorageOperationResult> UploadAsync(StorageUploadRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // TestAsync opens and cancels its own connection, so it runs before this one is made.
        await TestAsync(request.Target, cancellationToken).ConfigureAwait(false);
        // Held until the method returns, covering the chunked upload and the protection step that
        // follows it.
        using var connection = NetworkShareConnection.Connect(request.Target.NetworkShare);

        if (!File.Exists(request.SourceFilePath))
        {
            return StorageOperationResult.Failure($"Source file was not found: {request.SourceFilePath}", request.ObjectKey);
        }

        var destinationPath = ResolveObjectPath(request.Target, request.ObjectKey);
        CreateParentDirectory(destinationPath);

        if (File.Exists(destinationPath) && !request.Overwrite)
        {
            return StorageOperationResult.Failure($"Destination file already exists: {destinationPath}", request.ObjectKey);
        }

        var uploadResult = await ChunkedFileUploader.UploadAsync(
            resumableUploadState,
            Provider,
            request,
            destinationPath,
            "File uploaded to network share.",
            cancellationToken).ConfigureAwait(false);

        // Uses the share's own immutability setting; a warning from Apply is appended to the
        // message, and the result stays successful.
        if (uploadResult.Succeeded && request.Target.NetworkShare.ImmutabilityMode != StorageImmutabilityMode.Disabled)
        {
            var warning = LocalWriteProtectionApplier.Apply(destinationPath, request.Target.NetworkShare.ImmutabilityMode);
            if (warning is not null)
            {
                return uploadResult with { Message = uploadResult.Message + " (Not: " + warning + ")" };
            }
        }

        return uploadResult;
    }

    public async Task<StorageOperationResult> DownloadAsync(StorageDownloadRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Declared before the streams, so it is disposed after them: the files are closed before
        // the share connection is dropped.
        using var connection = NetworkShareConnection.Connect(request.Target.NetworkShare);

        var sourcePath = ResolveObjectPath(request.Target, request.ObjectKey);
        if (!File.Exists(sourcePath))
        {
            return StorageOperationResult.Failure($"Stored file was not found: {sourcePath}", request.ObjectKey);
        }

        if (File.Exists(request.DestinationFilePath) && !request.Overwrite)
        {
            return StorageOperationResult.Failure($"Destination file already exists: {request.DestinationFilePath}", request.ObjectKey);
        }

        CreateParentDirectory(request.DestinationFilePath);
        await using var source = File.OpenRead(sourcePath);
        await using var destination = new FileStream(
            request.DestinationFilePath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            StorageTransferBuffer.BufferSize,
            useAsync: true);
        await source.CopyToAsync(destination, cancellationToken).ConfigureAwait(false);
        return StorageOperationResult.Success("File downloaded from network share.", request.ObjectKey, source.Length);
    }

    public Task<StorageOperationResult> DeleteAsync(StorageDeleteRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // As with the local provider, a missing file counts as already deleted and returns
        // success.
        using var connection = NetworkShareConnection.Connect(request.Target.NetworkShare);

        var path = ResolveObjectPath(request.Target, request.ObjectKey);
        if (!File.Exists(path))
        {
            return Task.FromResult(StorageOperationResult.Success("File was already deleted.", request.ObjectKey));
        }

        File.Delete(path);
        return Task.FromResult(StorageOperationResult.Success("File deleted from network share.", request.ObjectKey));
    }

    public Task<IReadOnlyCollection<StorageObjectDescriptor>> ListAsync(StorageListRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        using var connection = NetworkShareConnection.Connect(request.Target.NetworkShare);

        var rootDirectoryPath = ResolveDirectoryPath(request.Target);
        if (!Directory.Exists(rootDirectoryPath))
        {
            return Task.FromResult<IReadOnlyCollection<StorageObjectDescriptor>>([]);
        }

        // ToArray materialises the lazy enumeration while the connection is still open; returning
        // the query itself would enumerate after Dispose.
        var files = Directory.EnumerateFiles(rootDirectoryPath, "*", SearchOption.AllDirectories)
            .Where(path => !path.EndsWith(".part", StringComparison.OrdinalIgnoreCase))
            .Select(path => CreateDescriptor(rootDirectoryPath, path))
            .Where(file => file.ObjectKey.StartsWith(request.Prefix ?? string.Empty, StringComparison.OrdinalIgnoreCase))
            .ToArray();

        return Task.FromResult<IReadOnlyCollection<StorageObjectDescriptor>>(files);
    }

    private static StorageObjectDescriptor CreateDescriptor(string rootDirectoryPath, string filePath)
    {
        var fileInfo = new FileInfo(filePath);
        return new StorageObjectDescriptor(
            Path.GetRelativePath(rootDirectoryPath, filePath).Replace('\\', '/'),
            fileInfo.Length,
            fileInfo.LastWriteTimeUtc);
    }

    private static string ResolveDirectoryPath(StorageTargetOptions target)
    {
        if (string.IsNullOrWhiteSpace(target.NetworkShare.SharePath))
        {
            throw new InvalidOperationException("Network share path is required.");
        }

        // Only trailing separators are trimmed, e.g. "\\server\backup\" becomes "\\server\backup".
        // The path is not made absolute here; GetFullPath is applied to the combined path in
        // ResolveObjectPath.
        return target.NetworkShare.SharePath.TrimEnd('\\', '/');
    }

    private static string ResolveObjectPath(StorageTargetOptions target, string objectKey)
    {
        if (string.IsNullOrWhiteSpace(objectKey))
        {
            throw new InvalidOperationException("Storage object key is required.");
        }

        var rootDirectoryPath = ResolveDirectoryPath(target);
        var normalizedRelativePath = objectKey.Replace('/', Path.DirectorySeparatorChar);
        var destinationPath = Path.GetFullPath(Path.Combine(rootDirectoryPath, normalizedRelativePath));
        // Same containment rule as the local provider. For example, root "\\server\backup\db" plus
        // key "../other/x" resolves to "\\server\backup\other\x". That path lacks the
        // "\\server\backup\db\" prefix, so the call throws.
        if (!destinationPath.StartsWith(Path.EndsInDirectorySeparator(rootDirectoryPath) ? rootDirectoryPath : rootDirectoryPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Storage object key resolves outside the network share.");
        }

        return destinationPath;
    }

    private static void CreateParentDirectory(string filePath)
    {
        var parent = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrWhiteSpace(parent))
        {
            Directory.CreateDirectory(parent);
        }
    }
}

/// <summary>
/// UNC paylaşım yoluna, verilen kimlik bilgisiyle WNetAddConnection2 ile bağlanır
/// ve nesne ömrü sonunda onu WNetCancelConnection2 ile düşürür.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class NetworkShareConnection : IDisposable
{
    /// <summary>
    /// Success return code of the WNet calls.
    /// </summary>
    private const int NoError = 0;
    /// <summary>
    /// 85 is returned when a connection to the name already exists; it is treated as success so
    /// that an open connection is reused, and it is not cancelled at Dispose.
    /// </summary>
    private const int ErrorAlreadyAssigned = 85; // mevcut bir bağlantıyı hatasız yeniden kullanmaya yönlendir

    /// <summary>
    /// Name of a connection this instance created and must cancel; null when no connection was made
    /// or an existing one was reused.
    /// </summary>
    private readonly string? remoteName;

    private NetworkShareConnection(string? remoteName)
    {
        this.remoteName = remoteName;
    }

    public static NetworkShareConnection Connect(NetworkShareStorageOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Without a share path or user name no connection is attempted, and the returned instance
        // does nothing on Dispose. File access then relies on whatever access the process already
        // has.
        if (string.IsNullOrWhiteSpace(options.SharePath) || string.IsNullOrWhiteSpace(options.UserName))
        {
            return new NetworkShareConnection(null);
        }

        // Trimmed the same way as ResolveDirectoryPath, so the name added here matches the root
        // used for file access.
        var remoteName = options.SharePath.TrimEnd('\\', '/');
        var qualifiedUser = string.IsNullOrWhiteSpace(options.Domain)
            ? options.UserName
            : options.Domain + "\\" + options.UserName;

        var netResource = new NetResource
        {
            dwType = ResourceTypeDisk,
            lpRemoteName = remoteName,
            lpLocalName = null,
            lpProvider = null
        };

        // Flags 0 requests a connection that is not remembered in the user profile, made with the
        // given password and user.
        var result = WNetAddConnection2(ref netResource, options.Password, qualifiedUser, connectionFlags: 0);
        // Any other code becomes an IOException carrying the raw Win32 code.
        if (result is not NoError and not ErrorAlreadyAssigned)
        {
            throw new IOException($"Ağ paylaşımına bağlanılamadı ({remoteName}) - Win32 hata kodu: {result}. Kullanıcı adı/parola/domain alanlarını ve paylaşım izinlerini kontrol edin.");
        }

        // A connection that already existed is reused but not owned, so Dispose leaves it to the
        // operations still using it.
        return new NetworkShareConnection(result == NoError ? remoteName : null);
    }

    /// <summary>
    /// Marshalled by position to the Win32 NETRESOURCE layout, so field order and types must stay
    /// as declared; the fields Connect does not set stay zero or null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NetResource
    {
        public int dwScope;
        public int dwType;
        public int dwDisplayType;
        public int dwUsage;
        public string? lpLocalName;
        public string? lpRemoteName;
        public string? lpComment;
        public string? lpProvider;
    }

    [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int WNetAddConnection2(ref NetResource netResource, string? password, string? userName, int connectionFlags);

    [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int WNetCancelConnection2(string? name, int connectionFlags, bool force);

    /// <summary>
    /// Marks the resource as a disk share for WNetAddConnection2.
    /// </summary>
    private const int ResourceTypeDisk = 1;

    public void Dispose()
    {
        // Nothing to undo in the no-credential or reused-connection cases.
        if (remoteName is null)
        {
            return;
        }

        // force=false: bağlantı üzerinde açık dosyalar varsa bağlantı zorla kapatılmaz.
        WNetCancelConnection2(remoteName, 0, force: false);
    }
}
