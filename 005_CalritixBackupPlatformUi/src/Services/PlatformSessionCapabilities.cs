/*
 * Extension methods that decide from the current session's roles whether the UI may offer tenant
 * or billing management.
 */
using System.Linq;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Shared.Platform;

namespace Calritix.Backup.Platform.Ui.Services;

public static class PlatformSessionCapabilities
{
    public static bool CanManageTenants(this IPlatformSessionStore sessionStore)
    {
        // A null session or null role list gives false instead of throwing.
        var roles = sessionStore.Current?.Roles;
        return roles is not null
               && (roles.Contains(PlatformUserRole.Admin) || roles.Contains(PlatformUserRole.SuperAdmin));
    }

    public static bool CanManageBilling(this IPlatformSessionStore sessionStore)
    {
        // Admin passes both checks, but SuperAdmin alone is not enough for billing.
        var roles = sessionStore.Current?.Roles;
        return roles is not null
               && (roles.Contains(PlatformUserRole.Admin) || roles.Contains(PlatformUserRole.BillingUser));
    }
}
