/*
 * Classifies a user count against a limit the same way StorageQuotaEvaluator does for bytes, with
 * the overage margin rounded down to whole users.
 */
namespace Calritix.Backup.Platform.Domain.Tenants;

public static class UserLimitEvaluator
{
    public static UserLimitStatus Evaluate(
        int currentUsers,
        int maxUsers,
        double maxOveragePercentage,
        UserLimitPolicy policy)
    {
        if (currentUsers <= maxUsers)
        {
            return UserLimitStatus.WithinLimit;
        }

        // E.g. 10 users at 0.25 give 2.5, floored to 2, for a ceiling of 12: 12 users follow the
        // policy and 13 are blocked.
        var maxExtraUsers = (int)Math.Floor(maxUsers * (decimal)Math.Max(0, maxOveragePercentage));
        var overageCeiling = maxUsers + maxExtraUsers;

        if (currentUsers > overageCeiling)
        {
            return UserLimitStatus.OverLimitBlocked;
        }

        return policy switch
        {
            UserLimitPolicy.Warn => UserLimitStatus.OverLimitWarning,
            UserLimitPolicy.Block => UserLimitStatus.OverLimitBlocked,
            _ => UserLimitStatus.OverLimitWarning,
        };
    }
}
