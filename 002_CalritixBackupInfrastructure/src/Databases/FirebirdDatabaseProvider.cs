/*
 * Backs up one Firebird database through the server's backup service, checks that the resulting
 * .fbk can be restored, then packages and hashes it. Every public operation first reduces the
 * source to exactly one database name. BuildConnectionString combines that name with the host,
 * port, credentials and any extra properties. BackupAsync runs the backup under a token that
 * combines the caller's token with a timeout, then restores the file into a scratch database and
 * drops it in a finally block. Only after that does it hand the file to DatabaseBackupPackager and
 * the SHA-256 hasher. ListDatabasesAsync reports success only when TestConnectionAsync can open a
 * connection and read the engine version.
 */
using System.Data.Common;
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Shared.Databases;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Services;

namespace Calritix.Backup.Infrastructure.Databases;

/// <summary>
/// Firebird için yedekleme sağlayıcısı.
///
/// Firebird kaynağı tam olarak bir veritabanı adı taşır; birden fazla
/// veritabanı adı içeren bir kaynak reddedilir.
/// </summary>
public sealed class FirebirdDatabaseProvider : IDatabaseProvider
{
    public DatabaseProviderKind Provider => DatabaseProviderKind.Firebird;

    public async Task<DatabaseConnectionTestResult> TestConnectionAsync(
        DatabaseSourceOptions source,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        // This runs outside the try, so a source with zero or several names throws instead of
        // returning a Failure result.
        var databaseName = GetSingleDatabaseName(source);
        try
        {
            await using var connection = new FbConnection(BuildConnectionString(source, databaseName));
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var command = connection.CreateCommand();
            // rdb$database has a single row, so this yields one value; a null result is passed on
            // as a null version.
            command.CommandText = "SELECT rdb$get_context('SYSTEM', 'ENGINE_VERSION') FROM rdb$database";
            command.CommandTimeout = 30;
            var version = (await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false))?.ToString();
            return DatabaseConnectionTestResult.Success("Firebird connection succeeded.", version);
        }
        catch (Exception exception) when (exception is FbException or InvalidOperationException)
        {
            // BuildConnectionString throws InvalidOperationException inside the try, so a missing
            // host or missing credentials also comes back as a Failure. Any other exception,
            // including cancellation, propagates.
            return DatabaseConnectionTestResult.Failure(exception.Message);
        }
    }

    /// <summary>
    /// Bağlantı testi başarılıysa kaynakta tanımlı tek veritabanı adını
    /// tek elemanlı bir liste olarak döner.
    /// </summary>
    public async Task<DatabaseListResult> ListDatabasesAsync(
        DatabaseSourceOptions source,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        // Resolved before the connection test, so a wrong name count throws here; on success this
        // name is the whole list.
        var databaseName = GetSingleDatabaseName(source);
        var connectionTestResult = await TestConnectionAsync(source, cancellationToken)
            .ConfigureAwait(false);
        if (!connectionTestResult.Succeeded)
        {
            return DatabaseListResult.Failure(connectionTestResult.Message);
        }

        return DatabaseListResult.Success(
            new[] { databaseName },
            string.Empty);
    }

    /// <summary>
    /// Firebird yedeğini <c>FbBackup</c> servisiyle alır, yedeğin geri
    /// yüklenebilirliğini doğrular ve ardından ortak
    /// <see cref="DatabaseBackupPackager"/> ile paketler (isteğe bağlı
    /// sıkıştırma ve şifreleme).
    /// </summary>
    public async Task<IReadOnlyList<DatabaseBackupResult>> BackupAsync(
        DatabaseBackupRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Provider, name count, host and credentials are all checked before anything touches the
        // file system.
        var databaseName = ValidateSource(request.Source);

        Directory.CreateDirectory(request.OutputDirectoryPath);

        var backupFilePath = CreateBackupFilePath(request, databaseName);
        var backup = new FbBackup
        {
            ConnectionString = BuildConnectionString(request.Source, databaseName),
            // ExecuteAsync waits for the server's service task only while it reads verbose output.
            Verbose = true
        };
        // The backup targets a single .fbk file at the path built from the prefix and a UTC
        // timestamp.
        backup.BackupFiles.Add(new FbBackupFile(backupFilePath, null));

        // The timeout starts counting here; for example, a value of 600 cancels the linked token
        // 600 seconds later unless the caller cancels first.
        using var timeoutCts = new CancellationTokenSource(
            TimeSpan.FromSeconds(request.Source.BackupCommandTimeoutSeconds));
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(
            cancellationToken,
            timeoutCts.Token);
        try
        {
            // The filter below separates the two cancel sources: caller cancellation propagates as
            // OperationCanceledException, and only a pure timeout becomes an
            // InvalidOperationException naming the seconds.
            await backup.ExecuteAsync(linkedCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            throw new InvalidOperationException(
                $"Firebird yedeklemesi zaman aşımına uğradı ({request.Source.BackupCommandTimeoutSeconds} saniye).");
        }

        // The restore check gets only the caller's token, so BackupCommandTimeoutSeconds does not
        // bound it.
        await VerifyBackupIntegrityAsync(request.Source, backupFilePath, cancellationToken)
            .ConfigureAwait(false);

        // The size and SHA-256 in the result come from the packaged file this returns, not from
        // the raw .fbk.
        var packagedFilePath = await DatabaseBackupPackager.PackageAsync(
            backupFilePath,
            databaseName,
            request.Source.Compress,
            request.Source.Encrypt,
            request.EncryptionPassword,
            request.EncryptionFormat,
            cancellationToken)
            .ConfigureAwait(false);

        var packagedFile = new FileInfo(packagedFilePath);
        var sha256 = await Calritix.Backup.Shared.Backup.Sha256FileHasher
            .ComputeHashAsync(packagedFilePath, cancellationToken)
            .ConfigureAwait(false);
        // A single-element list, because a Firebird source carries exactly one database.
        return
        [
            new DatabaseBackupResult(
                packagedFilePath,
                packagedFile.Length,
                DateTimeOffset.UtcNow,
                Provider.ToString(),
                databaseName,
                sha256)
        ];
    }

    /// <summary>
    /// Throws InvalidOperationException when the restore fails. The scratch database is removed
    /// whether the restore succeeds, fails or is cancelled.
    /// </summary>
    private static async Task VerifyBackupIntegrityAsync(
        DatabaseSourceOptions source,
        string backupFilePath,
        CancellationToken cancellationToken)
    {
        // The .fbk is restored into a throwaway .fdb on the same server; any
        // error here means the just-written backup is not restorable (missing
        // "create database" permission or a corrupt file).
        var scratchDatabasePath = Path.Combine(
            Path.GetDirectoryName(backupFilePath)!,
            $"calritix-fb-verify-{Guid.NewGuid():N}.fdb");
        // The scratch path is passed as the Database value, so the server resolves it. The GUID
        // name keeps it from colliding with an existing file that Replace would overwrite.
        var restore = new FbRestore
        {
            ConnectionString = BuildConnectionString(source, scratchDatabasePath),
            Verbose = true,
            Options = FbRestoreFlags.Create | FbRestoreFlags.Replace
        };
        restore.BackupFiles.Add(new FbBackupFile(backupFilePath, null));

        try
        {
            await restore.ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is FbException or InvalidOperationException)
        {
            // The original exception is kept as the inner exception. Cancellation is not one of
            // the filtered types, so it passes through, and the finally block still runs.
            throw new InvalidOperationException(
                "Firebird yedek dosyası (.fbk) doğrulanamadı - bir çöp (scratch) veritabanına restore denemesi " +
                "başarısız oldu, dosya bozuk olabilir ya da restore için gereken yetki yok. Firebird kullanıcısının " +
                "YENİ veritabanı oluşturma yetkisi olduğundan emin olun - yetki varsa ve hata sürüyorsa yedek dosyası " +
                "muhtemelen bozuktur, yedeklemeyi tekrar çalıştırın. Detay: " + exception.Message,
                exception);
        }
        finally
        {
            // TryDeleteScratchDatabaseAsync absorbs FbException, InvalidOperationException and
            // IOException. Cleanup errors of those kinds therefore do not replace the restore
            // exception.
            await TryDeleteScratchDatabaseAsync(source, scratchDatabasePath).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Takes no cancellation token, so cleanup still proceeds after the caller has cancelled.
    /// </summary>
    private static async Task TryDeleteScratchDatabaseAsync(
        DatabaseSourceOptions source,
        string scratchDatabasePath)
    {
        try
        {
            // Dropping through the server is tried first because the scratch database was created
            // by the server. The local file delete below is only a fallback for a file reachable
            // at this same path.
            await FbConnection.DropDatabaseAsync(BuildConnectionString(source, scratchDatabasePath))
                .ConfigureAwait(false);
            return;
        }
        catch (Exception exception) when (exception is FbException or InvalidOperationException)
        {
            // Dropping failed: fall through and delete the scratch file directly.
        }

        try
        {
            // The existence check lets this step do nothing when the server drop already removed
            // the file or the path is not visible from this machine.
            if (File.Exists(scratchDatabasePath))
            {
                File.Delete(scratchDatabasePath);
            }
        }
        catch (IOException)
        {
            // Cleanup failure is non-fatal.
        }
    }

    /// <summary>
    /// These checks are repeated here so that TestConnectionAsync and the scratch restore, which do
    /// not go through ValidateSource, reject the same bad sources.
    /// </summary>
    private static string BuildConnectionString(DatabaseSourceOptions source, string databaseName)
    {
        if (source.Provider != DatabaseProviderKind.Firebird)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı Firebird olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("Firebird sunucu adresi (host) zorunludur.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) ||
            string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("Firebird kullanıcı adı ve parola zorunludur.");
        }

        var builder = new FbConnectionStringBuilder
        {
            DataSource = source.Connection.Host,
            Port = source.Connection.Port ?? 3050,
            Database = databaseName,
            UserID = source.Connection.UserName,
            Password = source.Connection.Password,
            // ConnectionTimeout 30: erişilemeyen bir host:port için bağlantı
            // denemesinin süresiz beklemesini önler.
            ConnectionTimeout = 30
        };

        // The extra properties are applied after the fixed settings, so a matching key overrides a
        // value set above.
        foreach (var pair in source.Connection.AdditionalProperties)
        {
            builder[pair.Key] = pair.Value;
        }

        return builder.ConnectionString;
    }

    private static string CreateBackupFilePath(DatabaseBackupRequest request, string databaseName)
    {
        // For example, "/data/sales.fdb" gives the stem "sales". A name such as ".fdb" has an
        // empty stem, so the full name is used instead.
        var databaseFileStem = Path.GetFileNameWithoutExtension(databaseName);
        var defaultPrefix = SanitizeFileName(string.IsNullOrWhiteSpace(databaseFileStem)
            ? databaseName
            : databaseFileStem);
        // A caller-supplied prefix is sanitized too, so it cannot introduce path separators into
        // the file name.
        var prefix = string.IsNullOrWhiteSpace(request.FileNamePrefix)
            ? defaultPrefix
            : SanitizeFileName(request.FileNamePrefix);
        // The timestamp has one-second resolution, so two backups with the same prefix in the same
        // second get the same path.
        var timestamp = DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss");

        return Path.Combine(request.OutputDirectoryPath, $"{prefix}-{timestamp}.fbk");
    }

    private static string SanitizeFileName(string value)
    {
        var invalidCharacters = Path.GetInvalidFileNameChars();
        // Each character that is invalid in a file name becomes '_'; for example, "a/b" becomes
        // "a_b".
        var sanitized = new string(value.Select(character =>
            invalidCharacters.Contains(character) ? '_' : character).ToArray());

        // Only an empty or whitespace-only input reaches this fallback, since replacements keep
        // the length.
        return string.IsNullOrWhiteSpace(sanitized)
            ? "database"
            : sanitized;
    }

    private static string GetSingleDatabaseName(DatabaseSourceOptions source)
    {
        // Zero names and several names are both rejected, and the message reports the count that
        // was found.
        if (source.Connection.DatabaseNames.Count != 1)
        {
            throw new InvalidOperationException(
                $"Firebird tek veritabanlı bir motordur, {nameof(DatabaseConnectionOptions.DatabaseNames)} alanında " +
                $"tam olarak bir kayıt bekler, ancak {source.Connection.DatabaseNames.Count} adet bulundu.");
        }

        return source.Connection.DatabaseNames[0];
    }

    private static string ValidateSource(DatabaseSourceOptions source)
    {
        // The provider is checked first, then the name count, then the host and credentials. A
        // source with several problems reports the first one in that order.
        if (source.Provider != DatabaseProviderKind.Firebird)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı Firebird olmalı.");
        }

        var databaseName = GetSingleDatabaseName(source);

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("Firebird sunucu adresi (host) zorunludur.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) ||
            string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("Firebird kullanıcı adı ve parola zorunludur.");
        }

        return databaseName;
    }
}
