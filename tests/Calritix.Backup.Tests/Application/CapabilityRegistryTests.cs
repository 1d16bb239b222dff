/*
 * Checks that the storage and database capability registries hold one entry per value of their
 * provider enums, and that Get returns the entry for the kind asked.
 */
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Domain.Sources;
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.Common.Localization;

namespace Calritix.Backup.Tests.Application;

public sealed class CapabilityRegistryTests
{
    [Fact]
    public void Storage_registry_covers_every_provider_kind()
    {
        var registry = new DefaultStorageProviderCapabilityRegistry();

        // The matching count and the per-kind lookup below together leave no kind without an
        // entry.
        Assert.Equal(Enum.GetValues<StorageProviderKind>().Length, registry.List().Count);
        foreach (var kind in Enum.GetValues<StorageProviderKind>())
        {
            Assert.Equal(kind, registry.Get(kind).Provider);
            // Every kind also has a single-request limit entry, so none of them throws.
            StorageProviderChunkingLimits.DescribeMaximumSinglePutSize(kind);
        }
    }

    [Fact]
    public void Database_registry_lists_every_engine_with_its_port_and_name()
    {
        var registry = new DefaultDatabaseProviderCapabilityRegistry();

        Assert.Equal(Enum.GetValues<DatabaseProviderKind>().Length, registry.List().Count);
        foreach (var kind in Enum.GetValues<DatabaseProviderKind>())
        {
            // Each entry's display name must equal the localised name the enum's GetDisplayName
            // gives.
            Assert.Equal(kind.GetDisplayName(), registry.Get(kind).DisplayName);
        }

        var sqlServer = registry.Get(DatabaseProviderKind.SqlServer);
        // SQL Server defaults to port 1433, supports integrated security and needs no external
        // client tools, while PostgreSQL needs them.
        Assert.Equal(1433, sqlServer.DefaultPort);
        Assert.True(sqlServer.SupportsIntegratedSecurity);
        Assert.False(sqlServer.RequiresClientTooling);
        Assert.True(registry.Get(DatabaseProviderKind.PostgreSql).RequiresClientTooling);
        // A value outside the enum throws KeyNotFoundException rather than returning a default
        // entry.
        Assert.Throws<KeyNotFoundException>(() => registry.Get((DatabaseProviderKind)99));
    }
}
