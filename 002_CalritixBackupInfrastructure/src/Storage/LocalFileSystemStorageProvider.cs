/*
 * Stores backup files as plain files under one configured directory, mapping each slash-separated
 * object key to a path beneath it. An upload first calls TestAsync to prove the directory exists
 * and is writable. It then hands the copy to the shared chunked uploader along with the injected
 * resumable-upload state, and may write-protect the result afterwards. Download, delete and upload
 * resolve keys through the same containment check, so a key that resolves outside the root throws.
 * Listing turns paths back into keys with forward slashes, the form the other operations accept.
 */
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Infrastructure.Storage;

public sealed class LocalFileSystemStorageProvider(IResumableUploadState resumableUploadState) : IStorageProvider
{
    public StorageProviderKind Provider => StorageProviderKind.LocalFileSystem;

    /// <summary>
    /// Reports problems by throwing rather than by returning a result. A missing directory raises
    /// DirectoryNotFoundException and an unwritable one raises InvalidOperationException, and
    /// UploadAsync lets both reach its caller.
    /// </summary>
    public Task TestAsync(StorageTargetOptions target, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(target);

        var path = ResolveDirectoryPath(target);
        if (target.LocalFileSystem.CreateDirectoryIfMissing)
        {
            // The directory is created only when the option is set; otherwise a missing directory
            // falls through to the Exists check and throws.
            Directory.CreateDirectory(path);
        }

        if (!Directory.Exists(path))
        {
            throw new DirectoryNotFoundException($"Local storage directory was not found: {path}");
        }

        // Dizin görülebilse bile yazma izni yoksa yedekleme dosyası yazılamaz; bu yüzden
        // küçük bir deneme dosyası yazılıp silinerek yazma izni önceden doğrulanır.
        var probePath = Path.Combine(path, $".calritix-backup-test-{Guid.NewGuid():N}.tmp");
        try
        {
            File.WriteAllBytes(probePath, []);
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException or IOException)
        {
            throw new InvalidOperationException("Klasör görülebiliyor ama yazma testi başarısız oldu: " + path + ". Bu klasöre yazma izniniz olduğundan emin olun.", exception);
        }
        finally
        {
            // Cleanup errors are swallowed so a probe file that cannot be removed does not hide
            // the outcome of the write test; the GUID in the name keeps concurrent tests from
            // touching each other's probe.
            try
            {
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
        // Runs before the source check, so a bad target throws even when the source file is also
        // missing.
        await TestAsync(request.Target, cancellationToken).ConfigureAwait(false);

        if (!File.Exists(request.SourceFilePath))
        {
            return StorageOperationResult.Failure($"Source file was not found: {request.SourceFilePath}", request.ObjectKey);
        }

        var destinationPath = ResolveObjectPath(request.Target, request.ObjectKey);
        // Parent folders for nested keys are created before the exists check, e.g. key
        // "daily/db.bak" creates "<root>\daily".
        CreateParentDirectory(destinationPath);

        // With Overwrite false, an existing file yields a Failure result instead of an exception;
        // with true, the path is passed on unchanged.
        if (File.Exists(destinationPath) && !request.Overwrite)
        {
            return StorageOperationResult.Failure($"Destination file already exists: {destinationPath}", request.ObjectKey);
        }

        var uploadResult = await ChunkedFileUploader.UploadAsync(
            resumableUploadState,
            Provider,
            request,
            destinationPath,
            "File uploaded to local storage.",
            cancellationToken).ConfigureAwait(false);

        // Protection is applied only after a successful upload; with mode Disabled the file stays
        // writable so it can be overwritten or deleted later.
        if (uploadResult.Succeeded && request.Target.LocalFileSystem.ImmutabilityMode != StorageImmutabilityMode.Disabled)
        {
            // Apply returns null when protection was set and a warning text otherwise; the I/O,
            // access and platform errors it catches do not propagate.
            var warning = LocalWriteProtectionApplier.Apply(destinationPath, request.Target.LocalFileSystem.ImmutabilityMode);
            if (warning is not null)
            {
                // Yedek dosyası başarıyla yazıldı; yalnızca yazma koruması eklenemedi.
                // Bu yüzden sonuç başarısız sayılmaz, uyarı sonuç mesajına eklenir.
                return uploadResult with { Message = uploadResult.Message + " (Not: " + warning + ")" };
            }
        }

        return uploadResult;
    }

    public async Task<StorageOperationResult> DownloadAsync(StorageDownloadRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var sourcePath = ResolveObjectPath(request.Target, request.ObjectKey);
        if (!File.Exists(sourcePath))
        {
            return StorageOperationResult.Failure($"Stored file was not found: {sourcePath}", request.ObjectKey);
        }

        // The overwrite check comes before any stream is opened; FileMode.Create then truncates an
        // existing destination.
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
        // The reported size is the stored file's length, read after the copy.
        return StorageOperationResult.Success("File downloaded from local storage.", request.ObjectKey, source.Length);
    }

    public Task<StorageOperationResult> DeleteAsync(StorageDeleteRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var path = ResolveObjectPath(request.Target, request.ObjectKey);
        // A missing file counts as success, so repeating a delete does not fail.
        if (!File.Exists(path))
        {
            return Task.FromResult(StorageOperationResult.Success("File was already deleted.", request.ObjectKey));
        }

        File.Delete(path);
        return Task.FromResult(StorageOperationResult.Success("File deleted from local storage.", request.ObjectKey));
    }

    public Task<IReadOnlyCollection<StorageObjectDescriptor>> ListAsync(StorageListRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var rootDirectoryPath = ResolveDirectoryPath(request.Target);
        if (!Directory.Exists(rootDirectoryPath))
        {
            return Task.FromResult<IReadOnlyCollection<StorageObjectDescriptor>>([]);
        }

        // Walks all subdirectories and never lists files ending in ".part". The prefix is compared
        // case-insensitively against the slash form of the key, and a null prefix matches every
        // file.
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
        if (string.IsNullOrWhiteSpace(target.LocalFileSystem.DirectoryPath))
        {
            throw new InvalidOperationException("Local storage directory path is required.");
        }

        // GetFullPath makes a relative setting absolute against the process's current directory,
        // so the root check in ResolveObjectPath compares like with like.
        return Path.GetFullPath(target.LocalFileSystem.DirectoryPath);
    }

    private static string ResolveObjectPath(StorageTargetOptions target, string objectKey)
    {
        if (string.IsNullOrWhiteSpace(objectKey))
        {
            throw new InvalidOperationException("Storage object key is required.");
        }

        var rootDirectoryPath = ResolveDirectoryPath(target);
        // Keys use "/" as separator; it is turned into the platform separator before combining.
        var normalizedRelativePath = objectKey.Replace('/', Path.DirectorySeparatorChar);
        var destinationPath = Path.GetFullPath(Path.Combine(rootDirectoryPath, normalizedRelativePath));
        // The root is compared with a trailing separator so a sibling such as "<root>Old" does not
        // pass. For example, root "C:\Backups" and key "../x.bak" give "C:\x.bak", which fails the
        // check and throws. Case is ignored in the comparison.
        if (!destinationPath.StartsWith(Path.EndsInDirectorySeparator(rootDirectoryPath) ? rootDirectoryPath : rootDirectoryPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Storage object key resolves outside the local storage directory.");
        }

        return destinationPath;
    }

    private static void CreateParentDirectory(string filePath)
    {
        var parent = Path.GetDirectoryName(filePath);
        // A path with no parent yields null or empty, and creating a directory is skipped.
        if (!string.IsNullOrWhiteSpace(parent))
        {
            Directory.CreateDirectory(parent);
        }
    }
}
