/*
 * Builds the backup infrastructure's service collection over a temporary folder and checks that
 * every product service, plus the Quartz scheduler factory, resolves to non-null instances inside
 * a scope, reporting all failures together.
 */
using Calritix.Backup.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;
using Quartz;

namespace Calritix.Backup.Tests.Infrastructure.Backup;

public sealed class InfrastructureRegistrationTests
{
    [Fact]
    public async Task Every_service_the_infrastructure_registers_resolves()
    {
        using var folder = new TempFolder();
        var (services, _) = BackupInfrastructureHost.Register(folder);
        // ValidateOnBuild makes a missing dependency fail here rather than on first use, and
        // ValidateScopes rejects scoped services captured by singletons.
        await using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });

        var failures = new List<string>();
        // Keyed and open generic registrations are skipped because a plain GetServices call cannot
        // resolve them.
        foreach (var serviceType in services
                     .Where(descriptor => !descriptor.IsKeyedService && !descriptor.ServiceType.ContainsGenericParameters)
                     // The product's own services and the scheduler factory its jobs run on; the
                     // framework and Quartz register their internals alongside.
                     .Where(descriptor => descriptor.ServiceType.FullName!.StartsWith("Calritix.", StringComparison.Ordinal)
                         || descriptor.ServiceType == typeof(ISchedulerFactory))
                     .Select(descriptor => descriptor.ServiceType)
                     .Distinct())
        {
            try
            {
                // A fresh scope per type lets scoped services resolve and keeps one failure from
                // affecting the next type.
                using var scope = provider.CreateScope();
                Assert.All(scope.ServiceProvider.GetServices(serviceType), Assert.NotNull);
            }
            catch (Exception exception)
            {
                failures.Add($"{serviceType}: {exception.Message}");
            }
        }

        Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
    }
}
