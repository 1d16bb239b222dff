/*
 * Implements the Oracle database provider. Connection tests and database listing open a managed
 * OracleConnection built from the source options, while backups run the expdp tool instead of
 * using the driver. Both paths build the same host:port/service target from the single entry in
 * DatabaseNames, with the port defaulting to 1521. A backup validates the source and requires an
 * ExpdpDirectory provider property. It then names the dump from the prefix, the service and a UTC
 * timestamp, and runs expdp with the password sent on standard input and a limit of
 * BackupCommandTimeoutSeconds.
 */
using System.ComponentModel;
using System.Diagnostics;
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Shared.Databases;
using Oracle.ManagedDataAccess.Client;

namespace Calritix.Backup.Infrastructure.Databases;

/// <summary>
/// Oracle desteği Oracle'ın yerel <c>expdp</c> (Data Pump Export) aracı üzerinden sağlanır.
/// <c>expdp</c> sunucu tarafında çalışır; çıktı <c>.dmp</c> dosyası Oracle sunucusundaki bir <c>DIRECTORY</c>
/// nesnesinin işaret ettiği dosya yoluna yazılır ve bu nesneyi oluşturmak için DBA
/// ayrıcalığı gerekir. Bu uygulama bu DIRECTORY'yi oluşturamaz - sağlamak operatörün
/// sorumluluğundadır; <c>ProviderProperties["ExpdpDirectory"]</c> ile hangisi olduğu belirtilir.
/// </summary>
public sealed class OracleDatabaseProvider : IDatabaseProvider
{
    /// <summary>
    /// Its ToString() fills the Provider field of the backup result.
    /// </summary>
    public DatabaseProviderKind Provider => DatabaseProviderKind.Oracle;

    public async Task<DatabaseConnectionTestResult> TestConnectionAsync(
        DatabaseSourceOptions source,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        // BuildConnectionString also throws InvalidOperationException for its checks, so a missing
        // host, missing credentials or a wrong DatabaseNames count come back as a Failure result.
        // Cancellation and other exception types still propagate.
        try
        {
            await using var connection = new OracleConnection(BuildConnectionString(source));
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var command = connection.CreateCommand();
            // The banner row becomes the version text of the success result. ROWNUM = 1 limits it
            // to one row even when v$version has several.
            command.CommandText = "SELECT banner FROM v$version WHERE ROWNUM = 1";
            command.CommandTimeout = 30;

            var version = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            // A null scalar, as from a query with no row, passes null as the version.
            return DatabaseConnectionTestResult.Success("Oracle connection succeeded.", version?.ToString());
        }
        catch (Exception exception) when (exception is OracleException or InvalidOperationException)
        {
            return DatabaseConnectionTestResult.Failure(exception.Message);
        }
    }

    public async Task<DatabaseListResult> ListDatabasesAsync(
        DatabaseSourceOptions source,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        try
        {
            // Oracle'da veritabanı = belirlenen servis adı/SID; uzaktan başka veritabanı sayımı yok.
            var serviceName = GetSingleServiceName(source);

            await using var connection = new OracleConnection(BuildConnectionString(source));
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT banner FROM v$version WHERE ROWNUM = 1";
            command.CommandTimeout = 30;
            // The scalar is discarded; it only proves the session can run a statement before the
            // configured name is reported.
            await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);

            // The list is always the configured service name alone, e.g. DatabaseNames [ORCL]
            // yields [ORCL]; nothing is enumerated on the server.
            return DatabaseListResult.Success([serviceName], "1 veritabanı bulundu.");
        }
        catch (Exception exception) when (exception is OracleException or InvalidOperationException)
        {
            return DatabaseListResult.Failure(exception.Message);
        }
    }

    public async Task<IReadOnlyList<DatabaseBackupResult>> BackupAsync(
        DatabaseBackupRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Runs the same checks BuildConnectionString would, because this path never builds a
        // driver connection. Once it passes, GetSingleServiceName below cannot throw.
        ValidateSource(request.Source);

        var serviceName = GetSingleServiceName(request.Source);

        // A missing key yields null, which the whitespace check treats the same as a blank value.
        var expdpDirectory = request.Source.ProviderProperties.GetValueOrDefault("ExpdpDirectory");
        if (string.IsNullOrWhiteSpace(expdpDirectory))
        {
            throw new InvalidOperationException(
                "Oracle kaynağı için 'ExpdpDirectory' zorunludur: Data Pump (expdp) sunucu taraflı bir dışa aktarma aracıdır ve .dmp dosyasını Oracle sunucusundaki bir "
                + "DIRECTORY nesnesinin işaret ettiği dosya yoluna yazar (örn. bir DBA tarafından CREATE DIRECTORY dumpdir AS '/path/on/db/server'; ile önceden oluşturulmuş olmalıdır). "
                + "Bu uygulama bu DIRECTORY nesnesini oluşturamaz; ProviderProperties içinde mevcut nesnenin adını belirtin.");
        }

        Directory.CreateDirectory(request.OutputDirectoryPath);
        var dumpFileName = CreateDumpFileName(request, serviceName);
        // Any expdp failure, timeout or cancellation surfaces as an exception here, so a result is
        // returned only after expdp exits with code 0.
        await RunExpdpAsync(request, serviceName, expdpDirectory, dumpFileName, cancellationToken).ConfigureAwait(false);

        // FilePath is a DIRECTORY:file label on the server, e.g. DUMPDIR:ORCL-yyyyMMdd-HHmmss.dmp.
        // SizeBytes is 0 since the file is not read locally.
        return
        [
            new DatabaseBackupResult(
                FilePath: $"{expdpDirectory}:{dumpFileName}.dmp (Oracle sunucusunda, doğrudan erişilemeyebilir)",
                SizeBytes: 0,
                CreatedAt: DateTimeOffset.UtcNow,
                Provider: Provider.ToString(),
                DatabaseName: serviceName)
        ];
    }

    private static async Task RunExpdpAsync(
        DatabaseBackupRequest request,
        string serviceName,
        string expdpDirectory,
        string dumpFileName,
        CancellationToken cancellationToken)
    {
        var source = request.Source;

        var configuredPath = source.ProviderProperties.GetValueOrDefault("ExpdpPath");
        // Without ExpdpPath, the bare name expdp is resolved from the search path when the process
        // starts.
        var executable = string.IsNullOrWhiteSpace(configuredPath) ? "expdp" : configuredPath;

        var port = source.Connection.Port ?? 1521;

        // All three streams are redirected so the password can be written to stdin and both
        // outputs captured for the error message. UseShellExecute must be false for redirection to
        // work.
        var startInfo = new ProcessStartInfo
        {
            FileName = executable,
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
            CreateNoWindow = true
        };

        // The connect argument takes the form user@host:port/service; the password is supplied at
        // expdp's prompt through standard input. This is the same host, port and service used by
        // BuildConnectionString, so expdp reaches the same database the provider tests against.
        startInfo.ArgumentList.Add($"{source.Connection.UserName}@{source.Connection.Host}:{port}/{serviceName}");
        // The dump and log share one base name, so the .log to inspect on the server matches the
        // .dmp in the result.
        startInfo.ArgumentList.Add("directory=" + expdpDirectory);
        startInfo.ArgumentList.Add("dumpfile=" + dumpFileName + ".dmp");
        startInfo.ArgumentList.Add("logfile=" + dumpFileName + ".log");

        using var process = new Process { StartInfo = startInfo };

        try
        {
            // A missing or non-executable file makes Start throw Win32Exception, which is turned
            // into the message below about installing expdp or setting ExpdpPath.
            process.Start();
        }
        catch (Win32Exception)
        {
            throw new InvalidOperationException(
                "expdp bulunamadı. Oracle Client / Data Pump araçlarının kurulu ve hedef veritabanına erişebilir durumda olduğundan emin olun (genellikle DB sunucusunda veya TNS bağlantısı yapılandırılmış bir istemcide çalıştırılması gerekir), ya da kaynağın ayarlarında 'ExpdpPath' ile tam yolu belirtin.");
        }

        await process.StandardInput.WriteLineAsync(source.Connection.Password).ConfigureAwait(false);
        // Closing stdin after the single password line gives expdp end-of-file if it prompts
        // again, rather than leaving it waiting for input.
        process.StandardInput.Close();

        // Both streams are drained concurrently before waiting for exit; reading them only
        // afterwards could block once expdp fills a pipe buffer. These reads observe only the
        // caller's token.
        var stderrTask = process.StandardError.ReadToEndAsync(cancellationToken);
        var stdoutTask = process.StandardOutput.ReadToEndAsync(cancellationToken);

        // expdp süreci, operatörün 'BackupCommandTimeoutSeconds' olarak ayarladığı süreyi aşarsa sonlandırılır.
        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(source.BackupCommandTimeoutSeconds));
        // The linked token fires on whichever comes first, the caller's cancellation or the
        // timeout.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

        try
        {
            await process.WaitForExitAsync(linkedCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            // Reached only when the timeout fired and the caller did not cancel. If both fired,
            // the next catch rethrows the caller's cancellation instead.
            TryKillProcess(process);
            throw new InvalidOperationException(
                $"expdp işlemi {source.BackupCommandTimeoutSeconds} saniyelik zaman aşımı süresini aştı ve sonlandırıldı (servis: {serviceName}).");
        }
        catch (OperationCanceledException)
        {
            // Caller cancellation kills expdp and rethrows the original
            // OperationCanceledException.
            TryKillProcess(process);
            throw;
        }

        // Awaited only after exit, when expdp has closed its pipes and both reads can finish.
        var stderr = await stderrTask.ConfigureAwait(false);
        var stdout = await stdoutTask.ConfigureAwait(false);

        if (process.ExitCode != 0)
        {
            // Only non-blank streams are joined, e.g. empty stdout and stderr text X give just X
            // with no leading newline.
            var errorOutput = string.Join(Environment.NewLine, new[] { stdout, stderr }.Where(text => !string.IsNullOrWhiteSpace(text)));
            // Exit code 5 gets an extra note; any other non-zero code is reported with the number
            // alone.
            var exitCodeNote = process.ExitCode == 5
                ? " (exit code 5 = Data Pump işi tamamlandı ama sırasında hata(lar) oluştu)"
                : string.Empty;
            throw new InvalidOperationException(
                $"expdp başarısız oldu (çıkış kodu {process.ExitCode}){exitCodeNote} - bu, dışa aktarılan veride bir sorundan YA DA Oracle kullanıcısının Data Pump/DIRECTORY yetkisinin olmamasından (örn. EXP_FULL_DATABASE veya DIRECTORY nesnesine READ/WRITE) kaynaklanabilir. Oracle sunucusundaki Data Pump log dosyasını (.log) inceleyin - genellikle hangisi olduğunu gösterir. Detay: {errorOutput}");
        }
    }

    /// <summary>
    /// Zaman aşımı veya iptal sonrası expdp'i sonlandırmaya çalışır; zaten çıkmışsa atlar. Yalnızca
    /// InvalidOperationException (süreç zaten bittiğinde Kill tarafından atılır) yutulur.
    /// </summary>
    private static void TryKillProcess(Process process)
    {
        try
        {
            if (!process.HasExited)
            {
                // entireProcessTree also ends any child processes started under expdp.
                process.Kill(entireProcessTree: true);
            }
        }
        catch (InvalidOperationException)
        {
            // yarış koşulu: süreç bu arada sonlanmışsa - güvenle yok sayılabilir.
        }
    }

    /// <summary>
    /// Checks run in the order provider, host, credentials, then the service-name count inside
    /// GetSingleServiceName, so the first failing check decides the message.
    /// </summary>
    private static string BuildConnectionString(DatabaseSourceOptions source)
    {
        if (source.Provider != DatabaseProviderKind.Oracle)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı Oracle olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("Oracle sunucu adresi (host) zorunludur.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("Oracle kullanıcı adı ve parola zorunludur.");
        }

        var serviceName = GetSingleServiceName(source);
        var port = source.Connection.Port ?? 1521;

        // Example: Host db1, no Port and DatabaseNames [ORCL] give DataSource db1:1521/ORCL,
        // matching the connect argument RunExpdpAsync passes to expdp.
        var builder = new OracleConnectionStringBuilder
        {
            DataSource = $"{source.Connection.Host}:{port}/{serviceName}",
            UserID = source.Connection.UserName,
            Password = source.Connection.Password,
            ConnectionTimeout = 30,
        };

        // AdditionalProperties are applied last, so a key naming one of the settings above
        // overrides its value.
        foreach (var pair in source.Connection.AdditionalProperties)
        {
            builder[pair.Key] = pair.Value;
        }

        return builder.ConnectionString;
    }

    private static string GetSingleServiceName(DatabaseSourceOptions source)
    {
        // Zero names and several names are both rejected; an Oracle source targets exactly one
        // service name or SID.
        if (source.Connection.DatabaseNames.Count != 1)
        {
            throw new InvalidOperationException(
                "Oracle kaynağı için DatabaseNames listesi tam olarak bir eleman (TNS servis adı / SID) içermelidir.");
        }

        return source.Connection.DatabaseNames[0];
    }

    private static string CreateDumpFileName(DatabaseBackupRequest request, string serviceName)
    {
        var safeName = SanitizeFileName(serviceName);
        // A blank prefix is dropped rather than sanitized. For example, prefix nightly with
        // service ORCL gives nightly-ORCL-yyyyMMdd-HHmmss, while no prefix gives
        // ORCL-yyyyMMdd-HHmmss.
        var prefix = string.IsNullOrWhiteSpace(request.FileNamePrefix)
            ? safeName
            : $"{SanitizeFileName(request.FileNamePrefix)}-{safeName}";
        // UTC to the second, so two backups of the same service within one second get the same
        // name.
        var timestamp = DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss");
        return $"{prefix}-{timestamp}";
    }

    private static string SanitizeFileName(string value)
    {
        var invalidCharacters = Path.GetInvalidFileNameChars();
        // Each invalid character is replaced one for one by an underscore, e.g. ORCL/PDB becomes
        // ORCL_PDB. The invalid set depends on the operating system.
        var sanitized = new string(value.Select(character => invalidCharacters.Contains(character) ? '_' : character).ToArray());

        // A whitespace-only result falls back to the name database.
        return string.IsNullOrWhiteSpace(sanitized) ? "database" : sanitized;
    }

    /// <summary>
    /// Repeats BuildConnectionString's checks but tests the DatabaseNames count before credentials,
    /// so a source with both problems gets a different message on each path.
    /// </summary>
    private static void ValidateSource(DatabaseSourceOptions source)
    {
        if (source.Provider != DatabaseProviderKind.Oracle)
        {
            throw new InvalidOperationException("Veritabanı kaynağının sağlayıcısı Oracle olmalı.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.Host))
        {
            throw new InvalidOperationException("Oracle sunucu adresi (host) zorunludur.");
        }

        if (source.Connection.DatabaseNames.Count != 1)
        {
            throw new InvalidOperationException(
                "Oracle kaynağı için DatabaseNames listesi tam olarak bir eleman (TNS servis adı / SID) içermelidir.");
        }

        if (string.IsNullOrWhiteSpace(source.Connection.UserName) || string.IsNullOrWhiteSpace(source.Connection.Password))
        {
            throw new InvalidOperationException("Oracle kullanıcı adı ve parola zorunludur.");
        }
    }
}
