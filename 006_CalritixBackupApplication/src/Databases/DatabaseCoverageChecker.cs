/*
 * Loads the backup configuration once. For each enabled database source, in configuration order,
 * it resolves the source's provider, asks the server for its database list and compares that list
 * with the names selected for the source. Each source runs inside its own try blocks, so a failure
 * on one source is logged and the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Databases;

/// <summary>
/// Her etkin veritabanı kaynağındaki sunucu veritabanlarını listeler; seçili ama artık
/// sunucuda olmayan adları belirler. Sağlayıcı çözümlenemeyen veya bağlanılamayan kaynaklar
/// uyarı olarak günlüğe yazılır ve atlanır.
/// </summary>
public sealed class DatabaseCoverageChecker : IDatabaseCoverageChecker
{
    private readonly IBackupConfigurationStore configurationStore;
    private readonly IDatabaseProviderResolver providerResolver;
    private readonly ILogger<DatabaseCoverageChecker> logger;

    public DatabaseCoverageChecker(
        IBackupConfigurationStore configurationStore,
        IDatabaseProviderResolver providerResolver,
        ILogger<DatabaseCoverageChecker> logger)
    {
        this.configurationStore = configurationStore;
        this.providerResolver = providerResolver;
        this.logger = logger;
    }

    /// <summary>
    /// Returns one entry per enabled source whose listing succeeded, so the list can be shorter
    /// than the number of enabled sources, or empty.
    /// </summary>
    public async Task<IReadOnlyList<DatabaseCoverageCheckResult>> CheckAllAsync(CancellationToken cancellationToken = default)
    {
        BackupConfiguration configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        List<DatabaseCoverageCheckResult> results = new();

        foreach (DatabaseSourceOptions source in configuration.DatabaseSources.Where(item => item.IsEnabled))
        {
            IDatabaseProvider provider;
            try
            {
                // Resolution failures are caught apart from listing failures so that each kind of
                // failure gets its own warning text.
                provider = providerResolver.Resolve(source.Provider);
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception, "Veritabanı kapsam kontrolü: \"{SourceName}\" için sağlayıcı çözümlenemedi.", source.Name);
                continue;
            }

            Databases.Operations.DatabaseListResult listing;
            try
            {
                listing = await provider.ListDatabasesAsync(source, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception, "Veritabanı kapsam kontrolü: \"{SourceName}\" sunucusuna bağlanılamadı.", source.Name);
                continue;
            }

            // A listing that reports failure without throwing adds no result and writes no
            // warning.
            if (listing.Succeeded)
            {
                IReadOnlyList<string> serverDatabaseNames = listing.Databases;
                // Lookups ignore case by ordinal rules, so a selected "Sales" counts as present
                // when the server reports "SALES".
                HashSet<string> serverNameSet = new(serverDatabaseNames, StringComparer.OrdinalIgnoreCase);
                // Missing names keep their configured order and spelling: selected [Sales, hr,
                // Audit] against server [SALES, HR] gives [Audit], and a missing name selected
                // twice appears twice.
                List<string> missing = source.Connection.DatabaseNames
                    .Where(name => !serverNameSet.Contains(name))
                    .ToList();
                // The server list is passed on as the provider returned it, not as the
                // case-insensitive set.
                results.Add(new DatabaseCoverageCheckResult(source.Id, source.Name, serverDatabaseNames, missing));
            }
        }

        return results;
    }
}

/// <summary>Tek bir veritabanı kaynağı (sunucu) için kapsam kontrolü sonucu.</summary>
public sealed record DatabaseCoverageCheckResult(
    string SourceId,
    string SourceName,
    IReadOnlyList<string> ServerDatabaseNames,
    IReadOnlyList<string> MissingSelectedDatabaseNames);
