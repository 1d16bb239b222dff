/*
 * Backs up through each database provider against live local servers and restores the result with
 * the engine's own command-line tool. Each backup test creates a uniquely named database holding
 * two rows, runs the provider through BackUpAndCheckAsync, and unpacks the artifact if it was
 * compressed or encrypted. It then restores into a second database with Run and compares the rows,
 * and it drops both databases in a finally block. Source builds the provider options shared by
 * every test, and NewName keeps names from separate runs apart. Engines with no local server are
 * checked on a closed port and on argument validation, and the coverage checker and packager are
 * tested on their own.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Infrastructure.Databases;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Tests.Shared;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Extensions.Logging.Abstractions;
using MySqlConnector;
using Npgsql;

namespace Calritix.Backup.Tests.Infrastructure.Databases;

/// <summary>
/// Back-ups against the MariaDB, PostgreSQL and Firebird servers tests/servers.sh runs on
/// 127.0.0.1, each restored with the engine's own CLI tool; the engines that can't run here are
/// checked on their refused-connection and argument paths.
/// </summary>
public sealed class DatabaseProviderTests
{
    /// <summary>
    /// Names the source after its provider kind and takes host and password from TestServers. The
    /// given databases become DatabaseNames, and the backup tests read entry 0 back as the database
    /// to create.
    /// </summary>
    private static DatabaseSourceOptions Source(DatabaseProviderKind provider, int port, string user, params string[] databases) => new()
    {
        Name = provider + " test",
        Provider = provider,
        Connection = new DatabaseConnectionOptions
        {
            Host = TestServers.Host,
            Port = port,
            UserName = user,
            Password = TestServers.Password,
            // The test servers speak no TLS.
            EncryptConnection = false,
            DatabaseNames = [.. databases],
        },
    };

    /// <summary>
    /// Appends the first 8 hex digits of a fresh GUID, for example "calritix_" plus 8 lowercase hex
    /// characters, so runs never reuse a database or file name.
    /// </summary>
    private static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Passes each argument through ArgumentList, so paths and passwords need no quoting. It fails
    /// the test on a non-zero exit and puts both output streams in the message.
    /// </summary>
    private static void Run(string tool, IDictionary<string, string>? environment, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo(tool) { RedirectStandardError = true, RedirectStandardOutput = true };
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        // A null environment adds nothing, and the child keeps the inherited variables.
        foreach (var (key, value) in environment ?? new Dictionary<string, string>())
        {
            startInfo.Environment[key] = value;
        }

        using var process = Process.Start(startInfo)!;
        // Standard output is drained asynchronously while standard error is read on this thread.
        // Reading both to the end one after the other could stall once the tool fills the pipe of
        // the stream not being read.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{tool}: {error} {output.Result}");
    }

    /// <summary>
    /// Returns the single result only after every check passes. The connection test must succeed
    /// and the listing must include the database. The result must echo the provider kind's string
    /// and the database name, SizeBytes must equal the file's length on disk, and the stored
    /// SHA-256 must match a fresh hash of the file.
    /// </summary>
    private static async Task<DatabaseBackupResult> BackUpAndCheckAsync(IDatabaseProvider provider, DatabaseBackupRequest request, string database)
    {
        var test = await provider.TestConnectionAsync(request.Source);
        Assert.True(test.Succeeded, test.Message);
        var listing = await provider.ListDatabasesAsync(request.Source);
        Assert.True(listing.Succeeded, listing.Message);
        Assert.Contains(database, listing.Databases);

        // A request that selects one database must yield exactly one result.
        var result = Assert.Single(await provider.BackupAsync(request));
        Assert.Equal((provider.Provider.ToString(), database), (result.Provider, result.DatabaseName));
        Assert.Equal(new FileInfo(result.FilePath).Length, result.SizeBytes);
        Assert.True(await Sha256FileHasher.MatchesAsync(result.FilePath, result.Sha256Checksum));
        return result;
    }

    [Fact]
    public async Task MariaDb_backup_restores_to_the_same_rows()
    {
        var source = Source(DatabaseProviderKind.MySql, TestServers.MariaDbPort, TestServers.MariaDbUser, NewName("calritix_"));
        var database = source.Connection.DatabaseNames[0];
        var restored = database + "_r";
        // The connection names no database, so the same session can create and drop both the
        // source and the restore target.
        var server = $"Server={TestServers.Host};Port={TestServers.MariaDbPort};User ID={TestServers.MariaDbUser};Password={TestServers.Password};SslMode=None";
        await using var connection = new MySqlConnection(server);
        await connection.OpenAsync();
        // Runs the text on the one shared connection and returns the first column of the first
        // row, or null when the statements return none.
        async Task<object?> Sql(string text) { await using var command = new MySqlCommand(text, connection); return await command.ExecuteScalarAsync(); }
        // The restore target is created up front because the mysql client restores into an
        // existing database. The two rows give a known expected value.
        await Sql($"CREATE DATABASE {database}; CREATE DATABASE {restored}; CREATE TABLE {database}.t (id INT PRIMARY KEY, name VARCHAR(20)); INSERT INTO {database}.t VALUES (1, 'bir'), (2, 'iki');");
        using var folder = new TempFolder();
        try
        {
            var result = await BackUpAndCheckAsync(new MySqlDatabaseProvider(), new DatabaseBackupRequest(source, folder.Path), database);

            // Neither Compress nor Encrypt: the artifact is the plain dump itself.
            Assert.EndsWith(".sql", result.FilePath);
            // The mysql client reads the dump into the restore database through its source
            // command.
            Run("mysql", null, $"--host={TestServers.Host}", $"--port={TestServers.MariaDbPort}", $"--user={TestServers.MariaDbUser}",
                $"--password={TestServers.Password}", restored, "-e", "source " + result.FilePath);
            // GROUP_CONCAT, with its default comma separator and ordered by id, yields
            // "1:bir,2:iki" only if both rows came back unchanged.
            Assert.Equal("1:bir,2:iki", await Sql($"SELECT GROUP_CONCAT(id, ':', name ORDER BY id) FROM {restored}.t"));
        }
        finally
        {
            await Sql($"DROP DATABASE IF EXISTS {database}; DROP DATABASE IF EXISTS {restored};");
        }
    }

    [Fact]
    public async Task PostgreSql_compressed_backup_restores_to_the_same_rows()
    {
        var source = Source(DatabaseProviderKind.PostgreSql, TestServers.PostgreSqlPort, TestServers.PostgreSqlUser, NewName("calritix_"));
        // Compression is switched on in the source here and again in the request through
        // CompressNativeBackup.
        source.Compress = true;
        var database = source.Connection.DatabaseNames[0];
        var restored = database + "_r";
        // Pooling is off so that each connection really closes; PostgreSQL refuses DROP DATABASE
        // while any session is still connected to that database.
        string Server(string db) => $"Host={TestServers.Host};Port={TestServers.PostgreSqlPort};Username={TestServers.PostgreSqlUser};Password={TestServers.Password};Database={db};Pooling=false";
        // Opens a fresh connection per call because the target database changes from call to call.
        async Task<object?> Sql(string db, string text)
        {
            await using var connection = new NpgsqlConnection(Server(db));
            await connection.OpenAsync();
            await using var command = new NpgsqlCommand(text, connection);
            return await command.ExecuteScalarAsync();
        }

        // Both databases are created through the postgres database. The table is then created by
        // connecting to the new source database.
        await Sql("postgres", $"CREATE DATABASE {database}");
        await Sql("postgres", $"CREATE DATABASE {restored}");
        await Sql(database, "CREATE TABLE t (id INT PRIMARY KEY, name TEXT); INSERT INTO t VALUES (1, 'bir'), (2, 'iki');");
        using var folder = new TempFolder();
        try
        {
            var result = await BackUpAndCheckAsync(
                new PostgreSqlDatabaseProvider(), new DatabaseBackupRequest(source, folder.Path, CompressNativeBackup: true), database);

            // Compress packs pg_dump's own .sql.gz into a ZIP.
            Assert.EndsWith(".sql.gz.zip", result.FilePath);
            // Peels the layers in reverse order: the ZIP must hold exactly one entry, and that
            // entry is gunzipped into a plain SQL file for psql.
            var sqlPath = folder.File("restore.sql");
            using (var archive = ZipFile.OpenRead(result.FilePath))
            await using (var gzip = new GZipStream(Assert.Single(archive.Entries).Open(), CompressionMode.Decompress))
            await using (var sql = File.Create(sqlPath))
            {
                await gzip.CopyToAsync(sql);
            }

            // PGPASSWORD gives psql the password. ON_ERROR_STOP=1 makes any failed statement end
            // psql with a non-zero exit, which Run turns into a failed test.
            Run("psql", new Dictionary<string, string> { ["PGPASSWORD"] = TestServers.Password },
                "-h", TestServers.Host, "-p", TestServers.PostgreSqlPort.ToString(), "-U", TestServers.PostgreSqlUser,
                "-d", restored, "-v", "ON_ERROR_STOP=1", "-q", "-f", sqlPath);
            Assert.Equal("1:bir,2:iki", await Sql(restored, "SELECT string_agg(id || ':' || name, ',' ORDER BY id) FROM t"));
        }
        finally
        {
            // The databases are dropped through postgres because a database can't be dropped while
            // connected to itself.
            await Sql("postgres", $"DROP DATABASE IF EXISTS {database}");
            await Sql("postgres", $"DROP DATABASE IF EXISTS {restored}");
        }
    }

    [Fact]
    public async Task Firebird_encrypted_backup_is_verified_and_restores_to_the_same_rows()
    {
        // The server writes the databases and the .fbk, so they go into its folder.
        var prefix = NewName("t-");
        // Firebird names a database by its file path on the server, so both paths share the prefix
        // inside the server's folder.
        var database = Path.Combine(TestServers.FirebirdFolder, prefix + ".fdb");
        var restored = Path.Combine(TestServers.FirebirdFolder, prefix + "-r.fdb");
        var source = Source(DatabaseProviderKind.Firebird, TestServers.FirebirdPort, TestServers.FirebirdUser, database);
        source.Encrypt = true;
        using var folder = new TempFolder();
        // Pooling is off so that no idle connection keeps the database open when it is dropped at
        // the end.
        string Server(string db) => $"DataSource={TestServers.Host};Port={TestServers.FirebirdPort};Database={db};User={TestServers.FirebirdUser};Password={TestServers.Password};Pooling=false";
        await FbConnection.CreateDatabaseAsync(Server(database));
        await using (var connection = new FbConnection(Server(database)))
        {
            await connection.OpenAsync();
            await new FbCommand("CREATE TABLE t (id INT NOT NULL PRIMARY KEY, name VARCHAR(20))", connection).ExecuteNonQueryAsync();
            await new FbCommand("INSERT INTO t VALUES (1, 'bir')", connection).ExecuteNonQueryAsync();
            await new FbCommand("INSERT INTO t VALUES (2, 'iki')", connection).ExecuteNonQueryAsync();
        }

        try
        {
            // The output folder is the server's own folder because the Firebird server, not this
            // process, writes the .fbk there.
            var result = await BackUpAndCheckAsync(
                new FirebirdDatabaseProvider(), new DatabaseBackupRequest(source, TestServers.FirebirdFolder, prefix, EncryptionPassword: "Parola.123"), database);

            // Pbes2Aes: an AES ZIP holding the .fbk; the verification restore's scratch database is gone.
            Assert.True(ZipAesEncryptor.IsEncryptedZip(result.FilePath));
            // The verification restore's scratch files, matching calritix-fb-verify-*, must all be
            // gone from the temp folder.
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "calritix-fb-verify-*"));
            var plainZip = folder.File("plain.zip");
            // Decrypts into this test's temp folder, then deletes the encrypted artifact so the
            // shared server folder doesn't collect backups.
            await ZipAesEncryptor.DecryptZipAsync(result.FilePath, plainZip, "Parola.123");
            File.Delete(result.FilePath);
            ZipFile.ExtractToDirectory(plainZip, folder.Path);
            var fbk = Assert.Single(Directory.GetFiles(folder.Path, "*.fbk"));

            // gbak -c creates a new database from the .fbk at host/port:path on the server.
            Run("gbak", null, "-c", "-user", TestServers.FirebirdUser, "-password", TestServers.Password,
                fbk, $"{TestServers.Host}/{TestServers.FirebirdPort}:{restored}");
            await using var check = new FbConnection(Server(restored));
            await check.OpenAsync();
            Assert.Equal("1:bir,2:iki", await new FbCommand("SELECT LIST(id || ':' || name, ',') FROM (SELECT id, name FROM t ORDER BY id)", check).ExecuteScalarAsync());
        }
        finally
        {
            // Pools are cleared first so that no pooled connection still holds either database
            // when it is dropped.
            FbConnection.ClearAllPools();
            await FbConnection.DropDatabaseAsync(Server(database));
            // The restored database exists only if the test got as far as gbak.
            if (File.Exists(restored))
            {
                await FbConnection.DropDatabaseAsync(Server(restored));
            }
        }
    }

    /// <summary>
    /// Hands the checker one fixed configuration. SaveAsync discards whatever it is given.
    /// </summary>
    private sealed class ConfigurationStore(BackupConfiguration configuration) : IBackupConfigurationStore
    {
        public Task<BackupConfiguration> LoadAsync(CancellationToken cancellationToken = default) => Task.FromResult(configuration);

        public Task SaveAsync(BackupConfiguration configuration, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }

    [Fact]
    public async Task Coverage_check_warns_once_a_selected_database_is_dropped_and_skips_an_unregistered_kind()
    {
        var database = NewName("calritix_");
        // The postgres database always exists, so only the new database can go missing between the
        // two checks.
        var postgreSql = Source(DatabaseProviderKind.PostgreSql, TestServers.PostgreSqlPort, TestServers.PostgreSqlUser, "postgres", database);
        var configuration = new BackupConfiguration
        {
            DatabaseSources = [postgreSql, Source(DatabaseProviderKind.Oracle, 1521, "system", "ORCL")],
        };
        // The resolver registers no Oracle provider, so the Oracle source in the configuration has
        // nothing to resolve to.
        var resolver = new DatabaseProviderResolver([new MySqlDatabaseProvider(), new PostgreSqlDatabaseProvider()]);
        var checker = new DatabaseCoverageChecker(new ConfigurationStore(configuration), resolver, NullLogger<DatabaseCoverageChecker>.Instance);
        await using var connection = new NpgsqlConnection($"Host={TestServers.Host};Port={TestServers.PostgreSqlPort};Username={TestServers.PostgreSqlUser};Password={TestServers.Password};Database=postgres");
        await connection.OpenAsync();

        await new NpgsqlCommand($"CREATE DATABASE {database}", connection).ExecuteNonQueryAsync();
        // Exactly one report comes back: the checker skips the Oracle source rather than failing
        // the whole check.
        var before = Assert.Single(await checker.CheckAllAsync());
        await new NpgsqlCommand($"DROP DATABASE {database}", connection).ExecuteNonQueryAsync();
        var after = Assert.Single(await checker.CheckAllAsync());

        Assert.Throws<InvalidOperationException>(() => resolver.Resolve(DatabaseProviderKind.Oracle));
        Assert.Equal(postgreSql.Id, after.SourceId);
        Assert.Empty(before.MissingSelectedDatabaseNames);
        // Only the dropped database is reported missing; postgres stays covered.
        Assert.Equal([database], after.MissingSelectedDatabaseNames);
    }

    /// <summary>
    /// Asks the OS for a free loopback port, then releases it at once, so a connection to that port
    /// is refused.
    /// </summary>
    private static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task SqlServer_and_Oracle_report_a_refused_connection_as_a_failure()
    {
        var port = ClosedPort();
        IDatabaseProvider[] providers = [new SqlServerDatabaseProvider(), new OracleDatabaseProvider()];
        foreach (var provider in providers)
        {
            var source = Source(provider.Provider, port, "sa", "master");
            // SqlClient keeps retrying a refused connection until its connect timeout.
            if (provider.Provider == DatabaseProviderKind.SqlServer)
            {
                // Bounds SqlClient's retries to 3 seconds, so the test doesn't wait out the
                // default timeout.
                source.Connection.AdditionalProperties["Connect Timeout"] = "3";
            }

            var test = await provider.TestConnectionAsync(source);
            var listing = await provider.ListDatabasesAsync(source);

            Assert.False(test.Succeeded, provider.Provider.ToString());
            Assert.False(listing.Succeeded, provider.Provider.ToString());
            // A failed connection test must still carry a message explaining the failure.
            Assert.NotEmpty(test.Message);
        }
    }

    [Fact]
    public async Task Server_side_backups_are_refused_before_any_connection_without_their_folder_or_credentials()
    {
        using var folder = new TempFolder();
        IDatabaseProvider[] providers = [new SqlServerDatabaseProvider(), new Db2DatabaseProvider(), new OracleDatabaseProvider()];
        foreach (var provider in providers)
        {
            var source = Source(provider.Provider, ClosedPort(), "admin", "SALES");
            // Each provider throws before any connection is attempted. Reaching the closed port
            // would give a connection error instead of an InvalidOperationException naming the
            // missing setting: ExpdpDirectory for Oracle, SharedBackupPath for the others.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => provider.BackupAsync(new DatabaseBackupRequest(source, folder.File("out"))));
            Assert.Contains(provider.Provider == DatabaseProviderKind.Oracle ? "ExpdpDirectory" : "SharedBackupPath", error.Message);
        }

        // Db2's checks run before the IBM driver is loaded (it does not load on Linux).
        var db2 = new Db2DatabaseProvider();
        var noPassword = Source(DatabaseProviderKind.Db2, 50000, "db2inst1", "SALES");
        // With no password, the connection test must fail without reaching the server.
        noPassword.Connection.Password = null;
        Assert.False((await db2.TestConnectionAsync(noPassword)).Succeeded);
        // A source with no database names gets a failed listing.
        Assert.False((await db2.ListDatabasesAsync(Source(DatabaseProviderKind.Db2, 50000, "db2inst1"))).Succeeded);
        await Assert.ThrowsAsync<ArgumentNullException>(() => db2.BackupAsync(null!));
        // The output path was never created, so none of the refused backups wrote anything.
        Assert.False(Directory.Exists(folder.File("out")));
    }

    [Fact]
    public async Task Packager_writes_the_legacy_format_and_refuses_encryption_without_a_password()
    {
        using var folder = new TempFolder();
        // The dump holds non-ASCII text, so the round trip also checks that its encoding survives.
        var dump = folder.File("sales.bak", "yedek içeriği");

        // Encryption without a password throws, and the directory still holds only the untouched
        // dump.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            DatabaseBackupPackager.PackageAsync(dump, "sales", compress: false, encrypt: true, null, BackupEncryptionFormat.Pbes2Aes));
        Assert.Equal([dump], Directory.GetFiles(folder.Path));

        // Compress plus encrypt in the legacy format replaces the dump with a single
        // dump.zip.cbenc file; neither the original nor the intermediate ZIP is left behind.
        var packaged = await DatabaseBackupPackager.PackageAsync(dump, "sales", compress: true, encrypt: true, "Parola.123", BackupEncryptionFormat.LegacyAesCbc);

        Assert.Equal([dump + ".zip.cbenc"], Directory.GetFiles(folder.Path));
        var zip = folder.File("out.zip");
        // Decrypts back to a ZIP whose entry named sales.bak must hold the original text.
        await BackupFileEncryptor.DecryptFileAsync(packaged, zip, "Parola.123");
        using var archive = ZipFile.OpenRead(zip);
        using var reader = new StreamReader(Assert.Single(archive.Entries, entry => entry.Name == "sales.bak").Open());
        Assert.Equal("yedek içeriği", reader.ReadToEnd());
    }
}
