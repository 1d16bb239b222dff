/*
 * Backs up MySQL databases by running the external mysqldump tool, and also tests connections and
 * lists user databases through MySqlConnector. BackupAsync handles each configured database in
 * turn: it dumps to a timestamped .sql file, optionally gzips it and deletes the plain file,
 * checks the result for damage, and then hands it to DatabaseBackupPackager. Finally it hashes the
 * packaged file and records it. Connection checks return result objects instead of throwing, while
 * backup failures surface as InvalidOperationException and stop the remaining databases. The
 * shared validation rules are that the provider must be MySQL, the host is required, and both user
 * name and password are required.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Shared.Databases;
using MySqlConnector;

namespace Calritix.Backup.Infrastructure.Databases;

/// <summary>
/// Reads MySQL databases through MySqlConnector and produces native backups by invoking the
/// official <c>mysqldump</c> utility. The utility is resolved from the source provider settings
/// (<c>"MySqlDumpPath"</c>) or, when not set, from the operating system's <c>PATH</c>.
/// </summary>
public sealed class MySqlDatabaseProvider : IDatabaseProvider
{
    /// <summary>
    /// Schemas removed from ListDatabasesAsync output, matched case-insensitively, so "MySQL" and
    /// "mysql" are both hidden.
    /// </summary>
    private static readonly HashSet<string> SystemSchemas = new(StringComparer.OrdinalIgnoreCase)
    {
        "mysql",
        "information_schema",
        "performance_schema",
        "sys",
    };

    /// <summary>
    /// Text that mysqldump writes near the end of a complete plain dump; its absence from the file
    /// tail is treated as a truncated dump.
    /// </summary>
    private const string PlainDumpCompletionMarker = "-- Dump completed on";

    public DatabaseProviderKind Provider => DatabaseProviderKind.MySql;

    public async Task<DatabaseConnectionTestResult> TestConnectionAsync(
        DatabaseSourceOptions source,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        try
        {
            // BuildConnectionString throws InvalidOperationException for bad settings, and the
            // catch below turns that into a Failure result instead of an exception; cancellation
            // still propagates.
            await using var connection = new MySqlConnection(BuildConnectionString(source, database: null));
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT VERSION()";
            command.CommandTimeout = 30;
            var version = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);

            return DatabaseConnectionTestResult.Success(
                "MySQL connection succeeded.",
                version?.ToString());
        }
        catch (Exception exception) when (exception is MySqlException or InvalidOperationException)
        {
            // Only driver and configuration errors become a failure result; any other exception
            // type escapes to the caller.
            return DatabaseConnectionTestResult.Failure(exception.Message);
        }
    }

    public async Task<DatabaseListResult> ListDatabasesAsync(DatabaseSourceOptions source, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        try
        {
            await using var connection = new MySqlConnection(BuildConnectionString(source, database: null));
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var command = connection.CreateCommand();
            command.CommandText = "SHOW DATABASES";
            command.CommandTimeout = 30;

            var databases = new List<string>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                var databaseName = reader.GetString(0);
                if (!SystemSchemas.Contains(databaseName))
                {
                    databases.Add(databaseName);
                }
            }

            // The count reflects only non-system schemas, because filtering happens while reading.
            return DatabaseListResult.Success(databases, $"{databases.Count} veritabanı bulundu.");
        }
        catch (Exception exception) when (exception is MySqlException or InvalidOperationException)
        {
            return DatabaseListResult.Failure(exception.Message);
        }
    }

    public async Task<IReadOnlyList<DatabaseBackupResult>> BackupAsync(
        DatabaseBackupRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Validation runs before any directory or file is created, so a misconfigured source
        // leaves no output behind.
        ValidateSource(request.Source);
        Directory.CreateDirectory(request.OutputDirectoryPath);

        var results = new List<DatabaseBackupResult>();
        // Databases are processed one after another; an exception for one stops the loop, and
        // results already built are not returned.
        foreach (var databaseName in request.Source.Connection.DatabaseNames)
        {
            // The dump always starts as plain .sql; the .gz name is derived from it below rather
            // than by passing compressed: true.
            var dumpFilePath = CreateBackupFilePath(request, databaseName, compressed: false);
            await RunMySqlDumpAsync(request, databaseName, dumpFilePath, cancellationToken).ConfigureAwait(false);

            var finalFilePath = dumpFilePath;
            if (request.CompressNativeBackup)
            {
                var compressedFilePath = dumpFilePath + ".gz";
                await CompressFileAsync(dumpFilePath, compressedFilePath, cancellationToken).ConfigureAwait(false);
                // The uncompressed dump is removed only after compression has finished without
                // throwing, so at most the final file remains.
                File.Delete(dumpFilePath);
                finalFilePath = compressedFilePath;
            }

            // Verification uses the file that will be packaged: a full gzip read when compressed,
            // or a footer check on the plain file.
            await VerifyBackupIntegrityAsync(databaseName, finalFilePath, request.CompressNativeBackup, cancellationToken).ConfigureAwait(false);

            var packagedFilePath = await DatabaseBackupPackager.PackageAsync(
                finalFilePath,
                databaseName,
                request.Source.Compress,
                request.Source.Encrypt,
                request.EncryptionPassword,
                request.EncryptionFormat,
                cancellationToken).ConfigureAwait(false);

            // Size and checksum describe the packaged output, which may be compressed or encrypted
            // by the packager, not the raw dump.
            var packagedFile = new FileInfo(packagedFilePath);
            var checksum = await Calritix.Backup.Shared.Backup.Sha256FileHasher.ComputeHashAsync(packagedFilePath, cancellationToken).ConfigureAwait(false);
            results.Add(new DatabaseBackupResult(
                packagedFilePath,
                packagedFile.Length,
                DateTimeOffset.UtcNow,
                Provider.ToString(),
                databaseName,
                checksum));
        }

        return results;
    }

    private static async Task RunMySqlDumpAsync(
        DatabaseBackupRequest request,
        string databaseName,
        string outputFilePath,
        CancellationToken cancellationToken)
    {
        var source = request.Source;
        var toolPath = source.ProviderProperties.GetValueOrDefault("MySqlDumpPath");
        // A blank or missing MySqlDumpPath falls back to the bare name, which the OS resolves from
        // PATH.
        var executable = string.IsNullOrWhiteSpace(toolPath) ? "mysqldump" : toolPath;
        // The port falls back to 3306, the same value BuildConnectionString uses.
        var port = source.Connection.Port ?? 3306;

        var startInfo = new ProcessStartInfo
        {
            FileName = executable,
            UseShellExecute = false,
            RedirectStandardError = true,
            CreateNoWindow = true,
        };
        // ArgumentList passes each entry as one argument, so spaces in host, user or path need no
        // manual quoting.
        startInfo.ArgumentList.Add("--host=" + source.Connection.Host);
        startInfo.ArgumentList.Add($"--port={port}");
        startInfo.ArgumentList.Add("--user=" + source.Connection.UserName);
        startInfo.ArgumentList.Add("--single-transaction");
        // --result-file makes mysqldump write the file itself, so stdout is not redirected or read
        // here.
        startInfo.ArgumentList.Add("--result-file=" + outputFilePath);
        startInfo.ArgumentList.Add(databaseName);

        if (!string.IsNullOrEmpty(source.Connection.Password))
        {
            // The password goes in the child's environment as MYSQL_PWD, which mysqldump reads,
            // keeping it out of the visible argument list.
            startInfo.EnvironmentVariables["MYSQL_PWD"] = source.Connection.Password;
        }

        using var process = new Process { StartInfo = startInfo };
        try
        {
            process.Start();
        }
        catch (Win32Exception)
        {
            // Start throws Win32Exception when the executable cannot be found or launched; it is
            // turned into a message telling the user to add it to PATH or set MySqlDumpPath.
            throw new InvalidOperationException(
                "mysqldump.exe bulunamadı. PATH'e ekleyin veya kaynağın ayarlarında 'MySqlDumpPath' ile tam yolu belirtin.");
        }

        // stderr is drained while the process runs, because a full redirected pipe would otherwise
        // block mysqldump and the wait would never end.
        var stderrTask = process.StandardError.ReadToEndAsync(cancellationToken);
        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(source.BackupCommandTimeoutSeconds));
        // The linked token fires on either caller cancellation or the per-command timeout, and the
        // catch filters below tell the two apart.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);
        try
        {
            await process.WaitForExitAsync(linkedCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            TryKillProcess(process);
            throw new InvalidOperationException(
                $"mysqldump işlemi {source.BackupCommandTimeoutSeconds} saniyelik zaman aşımı süresini aştı ve sonlandırıldı (veritabanı: {databaseName}).");
        }
        catch (OperationCanceledException)
        {
            // The child process is killed before rethrowing so that a cancelled backup does not
            // leave mysqldump writing to the file.
            TryKillProcess(process);
            throw;
        }

        var stderr = await stderrTask.ConfigureAwait(false);
        // Any nonzero exit is a failure, and the captured stderr text is included in the message.
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"mysqldump başarısız oldu (çıkış kodu {process.ExitCode}): {stderr}");
        }
    }

    private static void TryKillProcess(Process process)
    {
        try
        {
            // HasExited and Kill can throw InvalidOperationException when the process has already
            // gone, which the catch below absorbs.
            if (!process.HasExited)
            {
                // entireProcessTree also stops any child processes the tool started.
                process.Kill(entireProcessTree: true);
            }
        }
        catch (InvalidOperationException)
        {
            // Process is already gone; nothing to clean up.
        }
    }

    private static async Task CompressFileAsync(string sourceFilePath, string destinationFilePath, CancellationToken cancellationToken)
    {
        await using var sourceStream = File.OpenRead(sourceFilePath);
        await using var destinationStream = File.Create(destinationFilePath);
        // Declared last, so it is disposed first; that writes the gzip trailer before the file
        // stream closes.
        await using var gzipStream = new GZipStream(destinationStream, CompressionLevel.Optimal);
        await sourceStream.CopyToAsync(gzipStream, cancellationToken).ConfigureAwait(false);
    }

    private static async Task VerifyBackupIntegrityAsync(string databaseName, string backupFilePath, bool isCompressed, CancellationToken cancellationToken)
    {
        if (isCompressed)
        {
            // Plain dumps get only a footer check; gzip files are fully decompressed, which is the
            // stronger test.
            await VerifyGzipIntegrityAsync(databaseName, backupFilePath, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            VerifyPlainDumpFooter(databaseName, backupFilePath);
        }
    }

    private static async Task VerifyGzipIntegrityAsync(string databaseName, string backupFilePath, CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = File.OpenRead(backupFilePath);
            await using var gzipStream = new GZipStream(stream, CompressionMode.Decompress);
            var buffer = new byte[81920];
            // The data is discarded; reading to the end makes GZipStream validate the stream and
            // its CRC32 trailer, and it throws InvalidDataException on a mismatch.
            while (await gzipStream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false) > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
        catch (InvalidDataException exception)
        {
            throw new InvalidOperationException(
                $"\"{databaseName}\" veritabanının yedek dosyası (.sql.gz) bozuk - gzip bütünlük kontrolü (CRC32) başarısız oldu. Yedeklemeyi tekrar çalıştırın - sorun tekrarlarsa disk alanını kontrol edin. Detay: {exception.Message}",
                exception);
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException or IOException)
        {
            // Access and lock errors get a separate message so they are not reported as file
            // corruption.
            throw new InvalidOperationException(
                $"\"{databaseName}\" veritabanının yedek dosyasına (.sql.gz) bütünlük kontrolü için erişilemedi - bozukluktan değil, bir izin/kilit sorunundan kaynaklanıyor olabilir. Dosyanın başka bir program tarafından kullanılmadığından ve bu hesabın okuma izni olduğundan emin olun. Detay: {exception.Message}",
                exception);
        }
    }

    private static void VerifyPlainDumpFooter(string databaseName, string backupFilePath)
    {
        // The stream is opened outside the using so that open failures get their own message while
        // read errors below propagate unchanged.
        FileStream stream;
        try
        {
            stream = File.OpenRead(backupFilePath);
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException or IOException)
        {
            throw new InvalidOperationException(
                $"\"{databaseName}\" veritabanının yedek dosyasına (.sql) bütünlük kontrolü için erişilemedi - bozukluktan değil, bir izin/kilit sorunundan kaynaklanıyor olabilir. Dosyanın başka bir program tarafından kullanılmadığından ve bu hesabın okuma izni olduğundan emin olun. Detay: {exception.Message}",
                exception);
        }

        using (stream)
        {
            // Reads at most the last 4096 bytes; for a 10,000-byte file it seeks to offset 5904,
            // and for a 100-byte file it seeks to 0 and reads all 100 bytes.
            var tailLength = (int)Math.Min(4096L, stream.Length);
            stream.Seek(-tailLength, SeekOrigin.End);
            var tail = new byte[tailLength];
            var totalRead = 0;
            // Read may return fewer bytes than asked, so it loops until the tail is full or end of
            // file is reached.
            while (totalRead < tailLength)
            {
                var read = stream.Read(tail, totalRead, tailLength - totalRead);
                if (read == 0)
                {
                    break;
                }

                totalRead += read;
            }

            // A multibyte character split at the tail start only damages the first few characters;
            // the ASCII marker near the end is unaffected.
            var content = Encoding.UTF8.GetString(tail, 0, totalRead);
            // An empty file gives tailLength 0 and empty content, so it fails this check.
            if (!content.Contains(PlainDumpCompletionMarker, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    $"\"{databaseName}\" veritabanının yedek dosyası (.sql) beklenen \"{PlainDumpCompletionMarker}\" bitiş satırıyla sonlanmıyor - mysqldump işlemi yarıda kesilmiş/kesik kalmış olabilir. Yedeklemeyi tekrar çalıştırın - sorun tekrarlarsa disk alanını kontrol edin, ya da daha güçlü bir doğrulama için sıkıştırmayı açın.");
            }
        }
    }

    private static string BuildConnectionString(DatabaseSourceOptions source, string? database)
    {
        if (source.Provider != DatabaseProviderKind.MySql)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı MySQL olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("MySQL sunucu adresi (host) zorunludur.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("MySQL kullanıcı adı ve parola zorunludur.");
        }

        var builder = new MySqlConnectionStringBuilder
        {
            Server = source.Connection.Host,
            Port = (uint)(source.Connection.Port ?? 3306),
            UserID = source.Connection.UserName,
            Password = source.Connection.Password,
            ConnectionTimeout = 30,
        };

        if (!string.IsNullOrWhiteSpace(database))
        {
            builder.Database = database;
        }

        // With encryption on, TrustServerCertificate picks Required, which encrypts without
        // validating the certificate; otherwise VerifyFull validates the certificate and the host
        // name; with encryption off, SSL is disabled.
        builder.SslMode = source.Connection.EncryptConnection
            ? source.Connection.TrustServerCertificate ? MySqlSslMode.Required : MySqlSslMode.VerifyFull
            : MySqlSslMode.None;

        // Extra properties are applied last, so they override any setting above, including SslMode
        // and timeouts; an unknown key makes the builder throw.
        foreach (var property in source.Connection.AdditionalProperties)
        {
            builder[property.Key] = property.Value;
        }

        return builder.ConnectionString;
    }

    private static string CreateBackupFilePath(DatabaseBackupRequest request, string databaseName, bool compressed)
    {
        var safeDatabaseName = SanitizeFileName(databaseName);
        // With prefix "nightly" and database "shop", the name becomes "nightly-shop-" followed by
        // a UTC yyyyMMdd-HHmmss timestamp and ".sql".
        var safePrefix = string.IsNullOrWhiteSpace(request.FileNamePrefix) ? safeDatabaseName : SanitizeFileName(request.FileNamePrefix) + "-" + safeDatabaseName;
        var timestamp = DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss");
        var extension = compressed ? "sql.gz" : "sql";
        return Path.Combine(request.OutputDirectoryPath, $"{safePrefix}-{timestamp}.{extension}");
    }

    private static string SanitizeFileName(string value)
    {
        var invalidCharacters = Path.GetInvalidFileNameChars();
        // Each character that is invalid in a file name on the current OS becomes '_'; on Windows
        // "my:db" becomes "my_db".
        var chars = value.Select(character => invalidCharacters.Contains(character) ? '_' : character).ToArray();
        var result = new string(chars);
        // Empty or whitespace-only names become "database", so the path always has a non-blank
        // stem.
        return string.IsNullOrWhiteSpace(result) ? "database" : result;
    }

    private static void ValidateSource(DatabaseSourceOptions source)
    {
        if (source.Provider != DatabaseProviderKind.MySql)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı MySQL olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("MySQL sunucu adresi (host) zorunludur.");
        }

        // Connection testing and listing do not need this database check; only backups require at
        // least one name.
        if (source.Connection.DatabaseNames.Count == 0)
        {
            throw new InvalidOperationException("En az bir MySQL veritabanı adı gereklidir.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("MySQL kullanıcı adı ve parola zorunludur.");
        }
    }
}
