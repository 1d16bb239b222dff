/*
 * Backs up PostgreSQL databases by running pg_dump as a child process for each selected database,
 * which writes a plain SQL file that pg_dump gzips itself when native compression is asked for.
 * Each file is then read back in full to check the gzip stream and the closing footer, handed to
 * DatabaseBackupPackager, and the packaged file is hashed with SHA-256. The connection test and
 * the listing go through Npgsql against the maintenance database, while the backup path never
 * opens an Npgsql connection. BuildConnectionString and the pg_dump launch share GetSslMode, so
 * both paths follow one TLS policy. Test and listing turn configuration and Npgsql errors into
 * failure results, whereas backup failures throw InvalidOperationException and end the run.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Shared.Databases;
using Npgsql;

namespace Calritix.Backup.Infrastructure.Databases;

/// <summary>
/// Reads PostgreSQL databases through Npgsql and produces native backups by invoking the official
/// <c>pg_dump</c> utility (plain SQL, restorable with <c>psql</c>). The utility is resolved from the
/// source provider settings (<c>"PgDumpPath"</c>) or, when not set, from the operating system's
/// <c>PATH</c>.
/// </summary>
public sealed class PostgreSqlDatabaseProvider : IDatabaseProvider
{
    /// <summary>
    /// VerifyBackupIntegrityAsync looks for this text only within the last 4096 bytes of the
    /// decompressed dump; a file without it is treated as a dump that was cut short.
    /// </summary>
    private const string PlainDumpCompletionMarker = "-- PostgreSQL database dump complete";

    /// <summary>The database every server has; the connection test and the listing connect to it.</summary>
    private const string MaintenanceDatabase = "postgres";

    /// <summary>
    /// DatabaseProviderResolver returns the first registered provider whose value matches the
    /// requested kind.
    /// </summary>
    public DatabaseProviderKind Provider => DatabaseProviderKind.PostgreSql;

    /// <summary>
    /// Returns the text of version() as the server version; a bad source makes
    /// BuildConnectionString throw InvalidOperationException, which is caught below and becomes a
    /// Failure result instead of an exception.
    /// </summary>
    public async Task<DatabaseConnectionTestResult> TestConnectionAsync(
        DatabaseSourceOptions source,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        try
        {
            // Connects to the maintenance database and not to a selected one, so the test passes
            // even when no database names are configured.
            await using var connection = new NpgsqlConnection(BuildConnectionString(source, MaintenanceDatabase));
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT version()";
            command.CommandTimeout = 30;
            var version = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);

            return DatabaseConnectionTestResult.Success("PostgreSQL connection succeeded.", version?.ToString());
        }
        catch (Exception exception) when (exception is NpgsqlException or InvalidOperationException)
        {
            return DatabaseConnectionTestResult.Failure(exception.Message);
        }
    }

    /// <summary>Template databases and those that refuse connections are left out.</summary>
    public async Task<DatabaseListResult> ListDatabasesAsync(DatabaseSourceOptions source, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        try
        {
            await using var connection = new NpgsqlConnection(BuildConnectionString(source, MaintenanceDatabase));
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var command = connection.CreateCommand();
            // Lists every database on the server, not only the selected ones, sorted by name so
            // the order is stable from call to call.
            command.CommandText = "SELECT datname FROM pg_database WHERE NOT datistemplate AND datallowconn ORDER BY datname";
            command.CommandTimeout = 30;

            var databases = new List<string>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                databases.Add(reader.GetString(0));
            }

            // A server with no matching databases still counts as a success, with a count of 0.
            return DatabaseListResult.Success(databases, $"{databases.Count} veritabanı bulundu.");
        }
        catch (Exception exception) when (exception is NpgsqlException or InvalidOperationException)
        {
            return DatabaseListResult.Failure(exception.Message);
        }
    }

    public async Task<IReadOnlyList<DatabaseBackupResult>> BackupAsync(
        DatabaseBackupRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Validation runs before any directory is created or any process is started, so a
        // misconfigured source fails without side effects.
        ValidateSource(request.Source);
        Directory.CreateDirectory(request.OutputDirectoryPath);

        var results = new List<DatabaseBackupResult>();
        // Each database goes through the same steps in turn: dump (gzip by pg_dump itself when
        // asked), integrity check, packaging, and hashing. A failure stops the loop.
        foreach (var databaseName in request.Source.Connection.DatabaseNames)
        {
            // The flag chosen here sets the .sql or .sql.gz extension, and the same flag adds
            // --compress in RunPgDumpAsync and picks GZipStream in the check below; all three must
            // stay in step.
            var dumpFilePath = CreateBackupFilePath(request, databaseName, request.CompressNativeBackup);
            // Throws InvalidOperationException when the tool cannot be started, times out or exits
            // with a non-zero code; a cancelled caller gets OperationCanceledException instead.
            await RunPgDumpAsync(request, databaseName, dumpFilePath, cancellationToken).ConfigureAwait(false);
            // A zero exit code does not prove a complete file, so the dump is read back before it
            // is packaged.
            await VerifyBackupIntegrityAsync(databaseName, dumpFilePath, request.CompressNativeBackup, cancellationToken).ConfigureAwait(false);

            // The path returned here, not dumpFilePath, is what gets measured and hashed below.
            var packagedFilePath = await DatabaseBackupPackager.PackageAsync(
                dumpFilePath,
                databaseName,
                request.Source.Compress,
                request.Source.Encrypt,
                request.EncryptionPassword,
                request.EncryptionFormat,
                cancellationToken).ConfigureAwait(false);

            var packagedFile = new FileInfo(packagedFilePath);
            // The hash describes the packaged file as it is stored, not the raw dump.
            var checksum = await Calritix.Backup.Shared.Backup.Sha256FileHasher.ComputeHashAsync(packagedFilePath, cancellationToken).ConfigureAwait(false);
            // The timestamp is taken after packaging and hashing, so it marks when the result was
            // finished, not when the dump began.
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

    /// <summary>
    /// Builds the pg_dump command line and environment, waits for the process under the source's
    /// timeout, and turns a missing tool, a timeout or a non-zero exit into
    /// InvalidOperationException.
    /// </summary>
    private static async Task RunPgDumpAsync(
        DatabaseBackupRequest request,
        string databaseName,
        string outputFilePath,
        CancellationToken cancellationToken)
    {
        var source = request.Source;
        // A missing or blank PgDumpPath falls back to the bare name, which the operating system
        // then looks up on PATH.
        var toolPath = source.ProviderProperties.GetValueOrDefault("PgDumpPath");
        var executable = string.IsNullOrWhiteSpace(toolPath) ? "pg_dump" : toolPath;

        // UseShellExecute must be false for stderr to be redirected and for the environment
        // variables below to reach the child; stdout is left alone because the dump goes to
        // --file.
        var startInfo = new ProcessStartInfo
        {
            FileName = executable,
            UseShellExecute = false,
            RedirectStandardError = true,
            CreateNoWindow = true,
        };
        // ArgumentList passes each entry as its own argument, so host names or paths with spaces
        // need no quoting; the port default of 5432 matches the one in BuildConnectionString.
        startInfo.ArgumentList.Add("--host=" + source.Connection.Host);
        startInfo.ArgumentList.Add($"--port={source.Connection.Port ?? 5432}");
        startInfo.ArgumentList.Add("--username=" + source.Connection.UserName);
        // The tool must never wait for a password prompt on a service without a console.
        startInfo.ArgumentList.Add("--no-password");
        // Plain format yields SQL text that ends with the footer the integrity check relies on.
        startInfo.ArgumentList.Add("--format=plain");
        if (request.CompressNativeBackup)
        {
            // With plain format, this makes pg_dump write a gzip file at level 6, which is why the
            // extension is sql.gz and the check reads through GZipStream.
            startInfo.ArgumentList.Add("--compress=6");
        }

        startInfo.ArgumentList.Add("--file=" + outputFilePath);
        startInfo.ArgumentList.Add("--dbname=" + databaseName);

        // The password goes into the child's environment instead of the argument list, which keeps
        // it off the process command line; the SSL mode follows the Npgsql connection's.
        startInfo.EnvironmentVariables["PGPASSWORD"] = source.Connection.Password;
        // Maps the same SslMode the Npgsql connection would use to libpq's names; GetSslMode
        // returns only Disable, Require or VerifyFull, so the default arm stands for VerifyFull.
        // Example: EncryptConnection and TrustServerCertificate both on give Require, sent as
        // "require".
        startInfo.EnvironmentVariables["PGSSLMODE"] = GetSslMode(source) switch
        {
            SslMode.Disable => "disable",
            SslMode.Require => "require",
            _ => "verify-full",
        };
        // Matches the 30-second Timeout that BuildConnectionString gives Npgsql connections.
        startInfo.EnvironmentVariables["PGCONNECT_TIMEOUT"] = "30";

        using var process = new Process { StartInfo = startInfo };
        try
        {
            // Start throws Win32Exception when the executable cannot be started, for example when
            // it is not on PATH, and that case becomes the message below.
            process.Start();
        }
        catch (Win32Exception)
        {
            throw new InvalidOperationException(
                "pg_dump bulunamadı. PATH'e ekleyin veya kaynağın ayarlarında 'PgDumpPath' ile tam yolu belirtin.");
        }

        // Stderr is drained while the dump runs, so a dump that writes many warnings cannot block
        // on a full pipe.
        var stderrTask = process.StandardError.ReadToEndAsync(cancellationToken);
        // The timeout covers only the wait for exit after a successful start; for example, a
        // BackupCommandTimeoutSeconds of 3600 lets one dump run for an hour. The linked token
        // fires on either the caller's cancellation or the timeout.
        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(source.BackupCommandTimeoutSeconds));
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);
        try
        {
            await process.WaitForExitAsync(linkedCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            // The filter has picked out the case where only the timeout fired; the whole process
            // tree is ended and the timeout is reported as a failure, not as cancellation.
            TryKillProcess(process);
            throw new InvalidOperationException(
                $"pg_dump işlemi {source.BackupCommandTimeoutSeconds} saniyelik zaman aşımı süresini aştı ve sonlandırıldı (veritabanı: {databaseName}).");
        }
        catch (OperationCanceledException)
        {
            // The caller cancelled: the process is ended and the OperationCanceledException is
            // rethrown so the caller sees a cancellation.
            TryKillProcess(process);
            throw;
        }

        // Stderr is awaited only after exit, and its text goes into the error message when the
        // exit code is non-zero.
        var stderr = await stderrTask.ConfigureAwait(false);
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"pg_dump başarısız oldu (çıkış kodu {process.ExitCode}): {stderr}");
        }
    }

    /// <summary>
    /// Between the HasExited check and Kill the process may end on its own; the
    /// InvalidOperationException from that race is swallowed. entireProcessTree also ends any
    /// children pg_dump started.
    /// </summary>
    private static void TryKillProcess(Process process)
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
            }
        }
        catch (InvalidOperationException)
        {
            // Process is already gone; nothing to clean up.
        }
    }

    /// <summary>
    /// Reads the whole dump (through gzip when compressed, which also checks the gzip CRC) and
    /// requires the footer line pg_dump writes at its very end.
    /// </summary>
    private static async Task VerifyBackupIntegrityAsync(string databaseName, string backupFilePath, bool isCompressed, CancellationToken cancellationToken)
    {
        string tail;
        try
        {
            await using var file = File.OpenRead(backupFilePath);
            await using var stream = isCompressed ? new GZipStream(file, CompressionMode.Decompress) : (Stream)file;
            // The large buffer is only for reading; the window keeps the tail that is searched.
            var buffer = new byte[81920];
            var window = new byte[4096];
            var windowLength = 0;
            int read;
            while ((read = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
            {
                // Keeps only the last 4096 bytes seen, where the footer must be.
                var keep = Math.Min(windowLength, window.Length - Math.Min(read, window.Length));
                // Example: with a full 4096-byte window and 1000 bytes read, keep is 3096, so the
                // newest 3096 old bytes move to the front and the 1000 new bytes follow, giving
                // 4096 again; with 4096 or more bytes read, keep is 0 and only the last 4096 bytes
                // of the buffer remain.
                Buffer.BlockCopy(window, windowLength - keep, window, 0, keep);
                var take = Math.Min(read, window.Length);
                Buffer.BlockCopy(buffer, read - take, window, keep, take);
                windowLength = keep + take;
            }

            // If the window begins in the middle of a multi-byte character, decoding yields a
            // replacement character at the start, which does not affect the search for the ASCII
            // footer.
            tail = Encoding.UTF8.GetString(window, 0, windowLength);
        }
        catch (InvalidDataException exception)
        {
            // Only the GZipStream path raises InvalidDataException, which is why the message names
            // the .sql.gz file and its CRC.
            throw new InvalidOperationException(
                $"\"{databaseName}\" veritabanının yedek dosyası (.sql.gz) bozuk - gzip bütünlük kontrolü (CRC32) başarısız oldu. Yedeklemeyi tekrar çalıştırın. Detay: {exception.Message}",
                exception);
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException or IOException)
        {
            // I/O and access errors are wrapped as well, so callers see InvalidOperationException
            // for every integrity failure.
            throw new InvalidOperationException(
                $"\"{databaseName}\" veritabanının yedek dosyasına bütünlük kontrolü için erişilemedi. Detay: {exception.Message}",
                exception);
        }

        // An ordinal search is enough because the footer is plain ASCII.
        if (!tail.Contains(PlainDumpCompletionMarker, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                $"\"{databaseName}\" veritabanının yedek dosyası beklenen \"{PlainDumpCompletionMarker}\" bitiş satırıyla sonlanmıyor - pg_dump işlemi yarıda kesilmiş olabilir. Yedeklemeyi tekrar çalıştırın - sorun tekrarlarsa disk alanını kontrol edin.");
        }
    }

    /// <summary>
    /// The test and the listing call this without ValidateSource, so it repeats the provider, host
    /// and credential checks itself; database is the maintenance database in both callers.
    /// </summary>
    private static string BuildConnectionString(DatabaseSourceOptions source, string database)
    {
        if (source.Provider != DatabaseProviderKind.PostgreSql)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı PostgreSQL olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("PostgreSQL sunucu adresi (host) zorunludur.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("PostgreSQL kullanıcı adı ve parola zorunludur.");
        }

        var builder = new NpgsqlConnectionStringBuilder
        {
            Host = source.Connection.Host,
            Port = source.Connection.Port ?? 5432,
            Username = source.Connection.UserName,
            Password = source.Connection.Password,
            Database = database,
            Timeout = 30,
            SslMode = GetSslMode(source),
        };

        // Applied last, so any key given here overrides the values set above, for example
        // replacing the 30-second Timeout; these entries reach only Npgsql connections, since
        // pg_dump gets its settings from the arguments and environment built in RunPgDumpAsync.
        foreach (var property in source.Connection.AdditionalProperties)
        {
            builder[property.Key] = property.Value;
        }

        return builder.ConnectionString;
    }

    /// <summary>
    /// With encryption on, trusting the server certificate downgrades to Require (encrypted,
    /// certificate unchecked); otherwise VerifyFull checks both the chain and the host name.
    /// </summary>
    private static SslMode GetSslMode(DatabaseSourceOptions source) => source.Connection.EncryptConnection
        ? source.Connection.TrustServerCertificate ? SslMode.Require : SslMode.VerifyFull
        : SslMode.Disable;

    /// <summary>
    /// Example: prefix "nightly" and database "sales" give nightly-sales-yyyyMMdd-HHmmss.sql.gz in
    /// the output folder, with the UTC time in seconds; two runs in the same second with the same
    /// names produce the same path.
    /// </summary>
    private static string CreateBackupFilePath(DatabaseBackupRequest request, string databaseName, bool compressed)
    {
        var safeDatabaseName = SanitizeFileName(databaseName);
        var safePrefix = string.IsNullOrWhiteSpace(request.FileNamePrefix) ? safeDatabaseName : SanitizeFileName(request.FileNamePrefix) + "-" + safeDatabaseName;
        var timestamp = DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss");
        var extension = compressed ? "sql.gz" : "sql";
        return Path.Combine(request.OutputDirectoryPath, $"{safePrefix}-{timestamp}.{extension}");
    }

    private static string SanitizeFileName(string value)
    {
        var invalidCharacters = Path.GetInvalidFileNameChars();
        // Each character that is invalid in a file name becomes '_', so "a/b" becomes "a_b"; an
        // empty or all-blank result falls back to "database".
        var result = new string(value.Select(character => invalidCharacters.Contains(character) ? '_' : character).ToArray());
        return string.IsNullOrWhiteSpace(result) ? "database" : result;
    }

    /// <summary>
    /// Unlike BuildConnectionString, this also requires at least one database name; no shared
    /// folder is needed because pg_dump writes the file where this process runs.
    /// </summary>
    private static void ValidateSource(DatabaseSourceOptions source)
    {
        if (source.Provider != DatabaseProviderKind.PostgreSql)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı PostgreSQL olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("PostgreSQL sunucu adresi (host) zorunludur.");
        }

        if (source.Connection.DatabaseNames.Count == 0)
        {
            throw new InvalidOperationException("En az bir PostgreSQL veritabanı adı gereklidir.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("PostgreSQL kullanıcı adı ve parola zorunludur.");
        }
    }
}
