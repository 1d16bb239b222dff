using System.Data;
using System.Data.Common;
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Shared.Databases;
using IBM.Data.Db2;

namespace Calritix.Backup.Infrastructure.Databases;

/// <summary>
/// IBM Db2 desteği IBM Data Server sağlayıcısı (Net.IBM.Data.Db2) üzerinden sağlanır. Db2'de her
/// veritabanı ayrı bir bağlantı hedefidir ve sunucudaki veritabanları SQL ile sayılamaz; bu yüzden
/// listeleme, kaynakta seçili adlardan bağlanılabilenleri döner. Yedek, sunucu tarafında
/// <c>SYSPROC.ADMIN_CMD</c> ile çalışan çevrimiçi <c>BACKUP DATABASE</c> komutuyla,
/// <see cref="DatabaseConnectionOptions.SharedBackupPath"/> klasörüne alınır (veritabanında arşiv
/// günlüğü açık olmalıdır); imaj dosyası oradan çıktı klasörüne taşınır ve paketlenir.
/// </summary>
public sealed class Db2DatabaseProvider : IDatabaseProvider
{
    public DatabaseProviderKind Provider => DatabaseProviderKind.Db2;

    /// <summary>Connects to the first selected database, since a Db2 connection always names one.</summary>
    public async Task<DatabaseConnectionTestResult> TestConnectionAsync(
        DatabaseSourceOptions source,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        try
        {
            var connectionString = BuildConnectionString(source, GetFirstDatabaseName(source));
            await using var connection = CreateConnection(connectionString);
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return DatabaseConnectionTestResult.Success("Db2 connection succeeded.", connection.ServerVersion);
        }
        catch (Exception exception) when (exception is DbException or InvalidOperationException)
        {
            return DatabaseConnectionTestResult.Failure(exception.Message);
        }
    }

    /// <summary>
    /// Lists the selected databases that accept a connection, so a database dropped from the
    /// server is missing from the list; when none accepts one, the last error is the failure.
    /// </summary>
    public async Task<DatabaseListResult> ListDatabasesAsync(DatabaseSourceOptions source, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        var databases = new List<string>();
        var lastError = string.Empty;
        try
        {
            GetFirstDatabaseName(source);
            foreach (var databaseName in source.Connection.DatabaseNames)
            {
                try
                {
                    await using var connection = CreateConnection(BuildConnectionString(source, databaseName));
                    await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                    databases.Add(databaseName);
                }
                catch (DbException exception)
                {
                    lastError = exception.Message;
                }
            }
        }
        catch (InvalidOperationException exception)
        {
            return DatabaseListResult.Failure(exception.Message);
        }

        return databases.Count == 0
            ? DatabaseListResult.Failure(lastError)
            : DatabaseListResult.Success(databases, $"{databases.Count} veritabanı bulundu.");
    }

    public async Task<IReadOnlyList<DatabaseBackupResult>> BackupAsync(
        DatabaseBackupRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ValidateSource(request.Source);
        Directory.CreateDirectory(request.OutputDirectoryPath);

        var source = request.Source;
        var sharedBackupPath = source.Connection.SharedBackupPath!;
        var results = new List<DatabaseBackupResult>();
        foreach (var databaseName in source.Connection.DatabaseNames)
        {
            string backupTime;
            try
            {
                await using var connection = CreateConnection(BuildConnectionString(source, databaseName));
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                await using var command = connection.CreateCommand();
                command.CommandText = "CALL SYSPROC.ADMIN_CMD(?)";
                command.CommandTimeout = source.BackupCommandTimeoutSeconds;
                var parameter = command.CreateParameter();
                parameter.DbType = DbType.String;
                parameter.Value = $"BACKUP DATABASE {databaseName} ONLINE TO {sharedBackupPath}"
                    + (request.CompressNativeBackup ? " COMPRESS" : string.Empty)
                    + " INCLUDE LOGS WITHOUT PROMPTING";
                command.Parameters.Add(parameter);

                // ADMIN_CMD answers a backup with one row whose first column is BACKUP_TIME, the
                // timestamp Db2 puts into the image's name.
                await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
                backupTime = await reader.ReadAsync(cancellationToken).ConfigureAwait(false)
                    ? reader.GetString(0).Trim()
                    : throw new InvalidOperationException($"Db2 yedek komutu bir yedek zamanı döndürmedi (veritabanı: {databaseName}).");
            }
            catch (DbException exception)
            {
                throw new InvalidOperationException(
                    $"Db2 yedeği alınamadı (veritabanı: {databaseName}). Çevrimiçi yedek için veritabanında arşiv günlüğünün açık olduğundan ve Db2 örnek hesabının '{sharedBackupPath}' klasörüne yazabildiğinden emin olun. Detay: {exception.Message}",
                    exception);
            }

            var backupFilePath = MoveBackupImage(sharedBackupPath, databaseName, backupTime, request.OutputDirectoryPath);
            var packagedFilePath = await DatabaseBackupPackager.PackageAsync(
                backupFilePath,
                databaseName,
                source.Compress,
                source.Encrypt,
                request.EncryptionPassword,
                request.EncryptionFormat,
                cancellationToken).ConfigureAwait(false);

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

    /// <summary>
    /// Only this method touches the IBM types; the rest works on ADO.NET's base classes.
    /// </summary>
    private static DbConnection CreateConnection(string connectionString) => new DB2Connection(connectionString);

    /// <summary>
    /// Db2 names the image DBNAME.0.INSTANCE.DBPART000.TIMESTAMP.001 on Linux/UNIX and
    /// DBNAME.0\INSTANCE\NODE0000\CATN0000\DATE\TIME.001 on Windows; with the separators taken out,
    /// both start with the database name and contain the timestamp. The moved file keeps that path
    /// with '.' for the separators.
    /// </summary>
    private static string MoveBackupImage(string sharedBackupPath, string databaseName, string backupTime, string outputDirectoryPath)
    {
        var imagePath = Directory.EnumerateFiles(sharedBackupPath, "*", SearchOption.AllDirectories)
            .Select(path => (Path: path, Relative: Path.GetRelativePath(sharedBackupPath, path)))
            .FirstOrDefault(item =>
                item.Relative.StartsWith(databaseName + ".", StringComparison.OrdinalIgnoreCase)
                && item.Relative.Replace(Path.DirectorySeparatorChar.ToString(), string.Empty).Contains(backupTime, StringComparison.Ordinal))
            .Path ?? throw new InvalidOperationException(
                $"Db2 yedek imajı '{sharedBackupPath}' klasöründe bulunamadı (veritabanı: {databaseName}, yedek zamanı: {backupTime}). Klasörün Db2 sunucusu ile bu servis arasında paylaşıldığından emin olun.");

        var destinationPath = Path.Combine(
            outputDirectoryPath,
            Path.GetRelativePath(sharedBackupPath, imagePath).Replace(Path.DirectorySeparatorChar, '.'));
        File.Move(imagePath, destinationPath, overwrite: true);
        return destinationPath;
    }

    private static string BuildConnectionString(DatabaseSourceOptions source, string databaseName)
    {
        if (source.Provider != DatabaseProviderKind.Db2)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı Db2 olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("Db2 sunucu adresi (host) zorunludur.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("Db2 kullanıcı adı ve parola zorunludur.");
        }

        // The keys are the IBM provider's own; the generic builder quotes the values.
        var builder = new DbConnectionStringBuilder
        {
            ["Server"] = $"{source.Connection.Host}:{source.Connection.Port ?? 50000}",
            ["Database"] = databaseName,
            ["UID"] = source.Connection.UserName,
            ["PWD"] = source.Connection.Password,
            ["Connect Timeout"] = 30,
        };

        // Db2 listens for TLS on its own SSL port; the certificate must be trusted by the client
        // keystore, so TrustServerCertificate has no counterpart here.
        if (source.Connection.EncryptConnection)
        {
            builder["Security"] = "SSL";
        }

        foreach (var property in source.Connection.AdditionalProperties)
        {
            builder[property.Key] = property.Value;
        }

        return builder.ConnectionString;
    }

    private static string GetFirstDatabaseName(DatabaseSourceOptions source)
    {
        if (source.Connection.DatabaseNames.Count == 0)
        {
            throw new InvalidOperationException("En az bir Db2 veritabanı adı gereklidir.");
        }

        return source.Connection.DatabaseNames[0];
    }

    private static void ValidateSource(DatabaseSourceOptions source)
    {
        if (source.Provider != DatabaseProviderKind.Db2)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı Db2 olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("Db2 sunucu adresi (host) zorunludur.");
        }

        GetFirstDatabaseName(source);

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("Db2 kullanıcı adı ve parola zorunludur.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.SharedBackupPath))
        {
            throw new InvalidOperationException(
                "Db2 kaynağı için 'SharedBackupPath' zorunludur: BACKUP DATABASE sunucu tarafında çalışır ve imaj dosyasını Db2 örneği yazar. "
                + "Hem Db2 örnek hesabının yazabildiği hem de bu servisin okuyabildiği bir paylaşılan klasör belirtin.");
        }
    }
}
