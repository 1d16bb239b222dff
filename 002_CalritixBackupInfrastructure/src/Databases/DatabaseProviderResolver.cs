using Calritix.Backup.Application.Databases;

namespace Calritix.Backup.Infrastructure.Databases;

/// <summary>
/// Picks the provider for a kind from every registered <see cref="IDatabaseProvider"/>; a kind
/// with no registered provider throws.
/// </summary>
public sealed class DatabaseProviderResolver : IDatabaseProviderResolver
{
    private readonly IReadOnlyList<IDatabaseProvider> providers;

    public DatabaseProviderResolver(IEnumerable<IDatabaseProvider> providers)
    {
        ArgumentNullException.ThrowIfNull(providers);
        this.providers = providers.ToArray();
    }

    public IDatabaseProvider Resolve(DatabaseProviderKind provider)
    {
        return providers.FirstOrDefault(item => item.Provider == provider)
            ?? throw new InvalidOperationException($"'{provider}' veritabanı sağlayıcısı için kayıtlı bir uygulama yok.");
    }
}
