using System.IO.Compression;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using System.IO.Enumeration;

namespace Calritix.Backup.Application.Backup;

// File systems backup part takes selected folders/files, writes them into a zip artifact,
// and returns that local artifact to the normal backup upload pipeline.
public sealed class FileSystemBackupArtifactBuilder : IFileSystemBackupArtifactBuilder
{
    // Builds one zip artifact for a configured file system source: every file on a full run, only
    // the files changed since the previous manifest on a differential run.
    public async Task<FileSystemBackupBuildResult> BuildAsync(
        FileSystemBackupBuildRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        FileSystemSourceOptions source = request.Source;
        string workingDirectoryPath = request.WorkingDirectoryPath;
        string? encryptionPassword = request.EncryptionPassword;

        if (source.IncludePaths.Count == 0)
        {
            throw new InvalidOperationException("File system source has no include path: " + source.Id);
        }

        Directory.CreateDirectory(workingDirectoryPath);

        // A differential run needs a manifest that names its full run; every FullBackupIntervalRuns
        // runs (the full one included) a new full copy starts the next chain.
        FileBackupManifest? previous = request.PreviousManifest;
        bool isIncremental = request.BackupMode == FileBackupMode.Differential
            && previous is not null
            && !string.IsNullOrWhiteSpace(previous.LastFullRunId)
            && previous.RunsSinceLastFull + 1 < request.FullBackupIntervalRuns;
        BuildScope scope = new(isIncremental ? previous!.Files : null, new Dictionary<string, FileBackupManifestEntry>());

        DateTimeOffset createdAt = DateTimeOffset.UtcNow;
        string safeName = CreateSafeName(source.Name);
        // Second-level timestamp in UTC; two builds of the same source within one second map to
        // the same path and File.Create overwrites the earlier one.
        string zipFilePath = Path.Combine(workingDirectoryPath, string.Concat(safeName, "-", createdAt.ToString("yyyyMMdd-HHmmss"), ".zip"));

        // The archive must be disposed before encryption or the size read below, because the zip
        // central directory is only written on dispose.
        await using (FileStream stream = File.Create(zipFilePath))
        using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            // Blank include entries are skipped silently; an all-blank list still yields an empty
            // archive.
            foreach (string includePath in source.IncludePaths.Where(path => !string.IsNullOrWhiteSpace(path)))
            {
                cancellationToken.ThrowIfCancellationRequested();
                AddPathToArchive(archive, includePath, source, scope, cancellationToken);
            }
        }

        // Optional at-rest encryption, applied only when the source opted in.
        if (source.Encrypt)
        {
            if (string.IsNullOrWhiteSpace(encryptionPassword))
            {
                throw new InvalidOperationException(
                    "\"" + source.Name + "\" kaynağı için Şifreleme açık ama Ayarlar > Varsayılanlar'da bir yedekleme şifreleme parolası tanımlı değil.");
            }

            if (request.EncryptionFormat == BackupEncryptionFormat.LegacyAesCbc)
            {
                string encryptedFilePath = zipFilePath + ".cbenc";
                await BackupFileEncryptor.EncryptFileAsync(zipFilePath, encryptedFilePath, encryptionPassword, cancellationToken).ConfigureAwait(false);
                // The plain zip is removed once the encrypted copy exists, so only the .cbenc file is
                // left in the working directory and handed on.
                File.Delete(zipFilePath);
                zipFilePath = encryptedFilePath;
            }
            else
            {
                // The AES zip replaces the plain one under the same name.
                string encryptedFilePath = zipFilePath + ".aes";
                await ZipAesEncryptor.EncryptZipAsync(zipFilePath, encryptedFilePath, encryptionPassword, source.Compress, cancellationToken).ConfigureAwait(false);
                File.Move(encryptedFilePath, zipFilePath, overwrite: true);
            }
        }

        FileInfo fileInfo = new FileInfo(zipFilePath);
        BackupArtifact artifact = new BackupArtifact(
            zipFilePath,
            fileInfo.Name,
            fileInfo.Length,
            createdAt,
            source.Name,
            "FileSystem",
            isIncremental ? FileBackupArtifactKind.Incremental : FileBackupArtifactKind.Full,
            isIncremental ? previous!.LastFullRunId : null);
        FileBackupManifest updatedManifest = new FileBackupManifest(
            request.JobId,
            source.Id,
            isIncremental ? previous!.LastFullRunId : request.RunId,
            isIncremental ? previous!.RunsSinceLastFull + 1 : 0,
            scope.CurrentFiles);
        return new FileSystemBackupBuildResult(artifact, updatedManifest, isIncremental);
    }

    // PreviousFiles is null on a full run; CurrentFiles collects every file seen for the next
    // manifest, whether it was archived or not.
    private sealed record BuildScope(
        IReadOnlyDictionary<string, FileBackupManifestEntry>? PreviousFiles,
        Dictionary<string, FileBackupManifestEntry> CurrentFiles);

    // Adds either a single file or a directory tree to the zip archive.
    private static void AddPathToArchive(
        ZipArchive archive,
        string includePath,
        FileSystemSourceOptions source,
        BuildScope scope,
        CancellationToken cancellationToken)
    {
        string fullPath = Path.GetFullPath(includePath);

        if (File.Exists(fullPath))
        {
            AddFileToArchive(archive, fullPath, Path.GetFileName(fullPath), source, scope, cancellationToken);
            return;
        }

        if (!Directory.Exists(fullPath))
        {
            // A missing include path fails the whole build rather than producing a partial
            // archive.
            throw new DirectoryNotFoundException("Include path was not found: " + includePath);
        }

        string rootEntryName = Path.GetFileName(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        foreach (string filePath in Directory.EnumerateFiles(fullPath, "*", SearchOption.AllDirectories))
        {
            cancellationToken.ThrowIfCancellationRequested();

            string relativePath = Path.GetRelativePath(fullPath, filePath);
            // Entry names always start with the folder's own name, so a root of C:\Data\ gives
            // entries like "Data/sub/a.txt"; the trailing separator is trimmed first because
            // GetFileName would return empty for it.
            AddFileToArchive(archive, filePath, Path.Combine(rootEntryName, relativePath), source, scope, cancellationToken);
        }

        if (!source.PreserveEmptyDirectories)
        {
            return;
        }

        foreach (string directoryPath in Directory.EnumerateDirectories(fullPath, "*", SearchOption.AllDirectories))
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A folder counts as empty only when it has no files and no subfolders at all; a
            // folder whose files were all excluded still gets no entry, and its parent is skipped
            // because it holds that subfolder.
            if (Directory.EnumerateFileSystemEntries(directoryPath).Any())
            {
                continue;
            }

            string relativePath = Path.GetRelativePath(fullPath, directoryPath);
            // The trailing slash is what makes the zip entry a directory rather than a zero-length
            // file.
            string entryName = NormalizeEntryName(Path.Combine(rootEntryName, relativePath)) + "/";
            archive.CreateEntry(entryName, CompressionLevel.NoCompression);
        }
    }

    // Adds a single file after applying source compression and exclude-pattern rules.
    private static void AddFileToArchive(
        ZipArchive archive,
        string filePath,
        string entryPath,
        FileSystemSourceOptions source,
        BuildScope scope,
        CancellationToken cancellationToken)
    {
        if (IsExcluded(entryPath, source.ExcludePatterns))
        {
            return;
        }

        cancellationToken.ThrowIfCancellationRequested();

        // A file counts as unchanged when its size and last write time equal the manifest's.
        string entryName = NormalizeEntryName(entryPath);
        FileInfo fileInfo = new FileInfo(filePath);
        FileBackupManifestEntry current = new FileBackupManifestEntry(fileInfo.Length, new DateTimeOffset(fileInfo.LastWriteTimeUtc));
        scope.CurrentFiles[entryName] = current;
        if (scope.PreviousFiles is not null
            && scope.PreviousFiles.TryGetValue(entryName, out FileBackupManifestEntry? previous)
            && previous == current)
        {
            return;
        }

        CompressionLevel compressionLevel = source.Compress
            ? CompressionLevel.Optimal
            : CompressionLevel.NoCompression;

        ZipFileExtensions.CreateEntryFromFile(
            archive,
            filePath,
            entryName,
            compressionLevel);
    }

    // Matches zip entry names against simple Windows wildcard patterns configured in the source.
    private static bool IsExcluded(string entryPath, IReadOnlyCollection<string> patterns)
    {
        string normalized = NormalizeEntryName(entryPath);

        return patterns
            .Where(pattern => !string.IsNullOrWhiteSpace(pattern))
            .Any(pattern => FileSystemName.MatchesSimpleExpression(pattern.AsSpan(), normalized.AsSpan(), true));
    }

    // Normalizes zip entry names so archives are readable across Windows and Unix systems.
    private static string NormalizeEntryName(string path)
    {
        return path.Replace('\\', '/').Trim('/');
    }

    // Produces a filesystem-safe artifact name from the configured source name.
    private static string CreateSafeName(string value)
    {
        string safe = string.Join("_", value.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
        // Falls back to a fixed name when the source name consists only of invalid characters or
        // whitespace.
        return string.IsNullOrWhiteSpace(safe) ? "file-system-source" : safe;
    }
}
