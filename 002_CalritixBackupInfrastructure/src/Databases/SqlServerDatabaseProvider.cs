/*
 * Backs up SQL Server databases through Microsoft.Data.SqlClient over one connection to master
 * that stays open for the whole run. For each selected database, the server writes a .bak file
 * into the shared folder and checks it there; this process then moves the file into the output
 * folder, packages it with DatabaseBackupPackager and hashes the result. The connection test, the
 * listing and the backup all build their connection with BuildConnectionString, which supports
 * both Windows and SQL logins. Test and listing return failure results for configuration and
 * SqlClient errors, while a backup failure throws InvalidOperationException and leaves the
 * remaining databases undone.
 */
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Shared.Databases;
using Microsoft.Data.SqlClient;

namespace Calritix.Backup.Infrastructure.Databases;

/// <summary>
/// SQL Server yedekleri sunucu tarafında <c>BACKUP DATABASE ... TO DISK</c> ile alınır: <c>.bak</c>
/// dosyasını SQL Server hizmeti yazar, bu yüzden hedef, hem SQL Server hizmet hesabının yazabildiği
/// hem de yedekleme servisinin okuyabildiği paylaşılan klasördür
/// (<see cref="DatabaseConnectionOptions.SharedBackupPath"/>; örneğin NAS veya admin$). Yedek
/// <c>RESTORE VERIFYONLY</c> ile doğrulanır, çıktı klasörüne taşınır ve paketlenir.
/// </summary>
public sealed class SqlServerDatabaseProvider : IDatabaseProvider
{
    /// <summary>master, tempdb, model and msdb have the ids 1 to 4 on every instance.</summary>
    private const int LastSystemDatabaseId = 4;

    /// <summary>
    /// DatabaseProviderResolver returns the first registered provider whose value matches the
    /// requested kind.
    /// </summary>
    public DatabaseProviderKind Provider => DatabaseProviderKind.SqlServer;

    public async Task<DatabaseConnectionTestResult> TestConnectionAsync(
        DatabaseSourceOptions source,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        try
        {
            await using var connection = new SqlConnection(BuildConnectionString(source));
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT @@VERSION";
            command.CommandTimeout = 30;
            var version = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);

            return DatabaseConnectionTestResult.Success("SQL Server connection succeeded.", version?.ToString());
        }
        catch (Exception exception) when (exception is SqlException or InvalidOperationException)
        {
            return DatabaseConnectionTestResult.Failure(exception.Message);
        }
    }

    /// <summary>System databases and databases that are not online are left out.</summary>
    public async Task<DatabaseListResult> ListDatabasesAsync(DatabaseSourceOptions source, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        try
        {
            await using var connection = new SqlConnection(BuildConnectionString(source));
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var command = connection.CreateCommand();
            // Lists every user database on the instance, not only the selected ones, sorted by
            // name; the id limit is sent as a parameter rather than written into the text.
            command.CommandText = "SELECT name FROM sys.databases WHERE database_id > @lastSystemId AND state = 0 ORDER BY name";
            command.Parameters.AddWithValue("@lastSystemId", LastSystemDatabaseId);
            command.CommandTimeout = 30;

            var databases = new List<string>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                databases.Add(reader.GetString(0));
            }

            // An instance with no user databases still counts as a success, with a count of 0.
            return DatabaseListResult.Success(databases, $"{databases.Count} veritabanı bulundu.");
        }
        catch (Exception exception) when (exception is SqlException or InvalidOperationException)
        {
            return DatabaseListResult.Failure(exception.Message);
        }
    }

    public async Task<IReadOnlyList<DatabaseBackupResult>> BackupAsync(
        DatabaseBackupRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Validation runs before the output folder is created or a connection is opened.
        ValidateSource(request.Source);
        Directory.CreateDirectory(request.OutputDirectoryPath);

        var source = request.Source;
        var results = new List<DatabaseBackupResult>();
        // The connection's catalog is master, so every database is backed up from there over this
        // single connection.
        await using var connection = new SqlConnection(BuildConnectionString(source));
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        // Each database in turn: server-side backup into the shared folder, verification on the
        // server, move into the output folder, packaging, and hashing. A failure stops the loop.
        foreach (var databaseName in source.Connection.DatabaseNames)
        {
            // The name is computed once and used for both the shared path and the output path, so
            // the moved file keeps it.
            var fileName = CreateBackupFileName(request, databaseName);
            // ValidateSource has already rejected a blank SharedBackupPath. The SQL Server service
            // resolves this path, so it must name the same folder for the server as it does for
            // this process.
            var sharedFilePath = Path.Combine(source.Connection.SharedBackupPath!, fileName);
            try
            {
                // Native compression is a server feature; the editions without it reject the
                // option with an error.
                var compression = request.CompressNativeBackup ? ", COMPRESSION" : string.Empty;
                // Database name and path go in as parameters, which BACKUP DATABASE accepts in
                // place of literals. INIT overwrites the backup sets already in a file of that
                // name, and CHECKSUM verifies page checksums while writing a backup checksum.
                await ExecuteAsync(
                    connection,
                    $"BACKUP DATABASE @database TO DISK = @path WITH INIT, CHECKSUM{compression}",
                    source.BackupCommandTimeoutSeconds,
                    cancellationToken,
                    ("@database", databaseName),
                    ("@path", sharedFilePath)).ConfigureAwait(false);
                // Runs on the server against the file just written, before it is moved, and checks
                // the backup checksum the previous command wrote.
                await ExecuteAsync(
                    connection,
                    "RESTORE VERIFYONLY FROM DISK = @path WITH CHECKSUM",
                    source.BackupCommandTimeoutSeconds,
                    cancellationToken,
                    ("@path", sharedFilePath)).ConfigureAwait(false);
            }
            catch (SqlException exception)
            {
                // A SqlException from either command is wrapped, so callers see
                // InvalidOperationException, with the database name and the folder permissions in
                // the message.
                throw new InvalidOperationException(
                    $"SQL Server yedeği alınamadı ya da doğrulanamadı (veritabanı: {databaseName}). SQL Server hizmet hesabının '{source.Connection.SharedBackupPath}' klasörüne yazma, bu servisin de okuma izni olduğundan emin olun. Detay: {exception.Message}",
                    exception);
            }

            var backupFilePath = Path.Combine(request.OutputDirectoryPath, fileName);
            // This process, not the server, moves the file, so it needs rights to read and delete
            // in the shared folder; a file of the same name in the output folder is replaced.
            File.Move(sharedFilePath, backupFilePath, overwrite: true);

            // The path returned here is what gets measured and hashed below.
            var packagedFilePath = await DatabaseBackupPackager.PackageAsync(
                backupFilePath,
                databaseName,
                source.Compress,
                source.Encrypt,
                request.EncryptionPassword,
                request.EncryptionFormat,
                cancellationToken).ConfigureAwait(false);

            var packagedFile = new FileInfo(packagedFilePath);
            // The hash describes the packaged file as it is stored, not the raw .bak.
            var checksum = await Calritix.Backup.Shared.Backup.Sha256FileHasher.ComputeHashAsync(packagedFilePath, cancellationToken).ConfigureAwait(false);
            // The timestamp is taken after packaging and hashing, so it marks when the result was
            // finished.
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

    private static async Task ExecuteAsync(
        SqlConnection connection,
        string commandText,
        int timeoutSeconds,
        CancellationToken cancellationToken,
        params (string Name, string Value)[] parameters)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = commandText;
        command.CommandTimeout = timeoutSeconds;
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }

        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Example: Host "db01" with Port 1433 gives the data source "db01,1433". Encryption on makes
    /// it Mandatory, and off leaves it Optional.
    /// </summary>
    private static string BuildConnectionString(DatabaseSourceOptions source)
    {
        if (source.Provider != DatabaseProviderKind.SqlServer)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı SQL Server olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("SQL Server sunucu adresi (host) zorunludur.");
        }

        // With Windows authentication the process's own identity is used, so a user name and
        // password are required only when it is off.
        if (!source.Connection.UseIntegratedSecurity
            && (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password)))
        {
            throw new InvalidOperationException("SQL Server kullanıcı adı ve parola zorunludur (Windows kimlik doğrulaması seçili değilken).");
        }

        var builder = new SqlConnectionStringBuilder
        {
            // Without a port the host may name an instance (HOST\SQLEXPRESS) found through the
            // SQL Browser service.
            DataSource = source.Connection.Port is { } port ? $"{source.Connection.Host},{port}" : source.Connection.Host,
            InitialCatalog = "master",
            IntegratedSecurity = source.Connection.UseIntegratedSecurity,
            Encrypt = source.Connection.EncryptConnection ? SqlConnectionEncryptOption.Mandatory : SqlConnectionEncryptOption.Optional,
            TrustServerCertificate = source.Connection.TrustServerCertificate,
            ConnectTimeout = 30,
        };

        // Credentials are set only for SQL logins, so integrated security never sends a user name
        // or password.
        if (!source.Connection.UseIntegratedSecurity)
        {
            builder.UserID = source.Connection.UserName;
            builder.Password = source.Connection.Password;
        }

        // Applied last, so any key given here overrides the values set above, such as
        // ConnectTimeout or Encrypt.
        foreach (var property in source.Connection.AdditionalProperties)
        {
            builder[property.Key] = property.Value;
        }

        return builder.ConnectionString;
    }

    /// <summary>
    /// Example: prefix "nightly" and database "sales" give nightly-sales-yyyyMMdd-HHmmss.bak, with
    /// UTC seconds; a repeat in the same second reuses the name, and WITH INIT then overwrites that
    /// file.
    /// </summary>
    private static string CreateBackupFileName(DatabaseBackupRequest request, string databaseName)
    {
        var safeDatabaseName = SanitizeFileName(databaseName);
        var safePrefix = string.IsNullOrWhiteSpace(request.FileNamePrefix) ? safeDatabaseName : SanitizeFileName(request.FileNamePrefix) + "-" + safeDatabaseName;
        var timestamp = DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss");
        return $"{safePrefix}-{timestamp}.bak";
    }

    private static string SanitizeFileName(string value)
    {
        var invalidCharacters = Path.GetInvalidFileNameChars();
        // Each character that is invalid in a file name becomes '_'; an empty or all-blank result
        // falls back to "database".
        var result = new string(value.Select(character => invalidCharacters.Contains(character) ? '_' : character).ToArray());
        return string.IsNullOrWhiteSpace(result) ? "database" : result;
    }

    /// <summary>
    /// Unlike BuildConnectionString, this also requires at least one database name and a shared
    /// folder, both of which only the backup path needs.
    /// </summary>
    private static void ValidateSource(DatabaseSourceOptions source)
    {
        if (source.Provider != DatabaseProviderKind.SqlServer)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı SQL Server olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("SQL Server sunucu adresi (host) zorunludur.");
        }

        if (source.Connection.DatabaseNames.Count == 0)
        {
            throw new InvalidOperationException("En az bir SQL Server veritabanı adı gereklidir.");
        }

        if (!source.Connection.UseIntegratedSecurity
            && (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password)))
        {
            throw new InvalidOperationException("SQL Server kullanıcı adı ve parola zorunludur (Windows kimlik doğrulaması seçili değilken).");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.SharedBackupPath))
        {
            throw new InvalidOperationException(
                "SQL Server kaynağı için 'SharedBackupPath' zorunludur: BACKUP DATABASE sunucu tarafında çalışır ve .bak dosyasını SQL Server hizmeti yazar. "
                + "Hem SQL Server hizmet hesabının yazabildiği hem de bu servisin okuyabildiği bir paylaşılan klasör belirtin (örn. \\\\nas\\yedek).");
        }
    }
}
