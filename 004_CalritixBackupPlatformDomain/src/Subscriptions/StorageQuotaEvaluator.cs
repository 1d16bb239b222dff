/*
 * Classifies storage usage against a quota: at or under the quota is within limits, above the
 * overage ceiling is always blocked, and in between the policy decides, with any policy other than
 * Warn or Block treated as a warning.
 */
namespace Calritix.Backup.Platform.Domain.Subscriptions;

public static class StorageQuotaEvaluator
{
    public static StorageQuotaStatus Evaluate(
        long usedBytes,
        long quotaBytes,
        double maxOveragePercentage,
        StorageQuotaPolicy policy)
    {
        if (usedBytes <= quotaBytes)
        {
            return StorageQuotaStatus.WithinQuota;
        }

        // The percentage is a fraction clamped at zero, e.g. quota 100 and 0.2 give a ceiling of
        // 120, so 110 bytes follow the policy and 121 are blocked; with a zero quota the ceiling
        // is zero and any used byte blocks.
        var maxExtraSpace = (long)(quotaBytes * (decimal)Math.Max(0, maxOveragePercentage));
        var overageCeiling = quotaBytes + maxExtraSpace;

        if (usedBytes > overageCeiling)
        {
            return StorageQuotaStatus.OverQuotaBlocked;
        }

        return policy switch
        {
            StorageQuotaPolicy.Warn => StorageQuotaStatus.OverQuotaWarning,
            StorageQuotaPolicy.Block => StorageQuotaStatus.OverQuotaBlocked,
            _ => StorageQuotaStatus.OverQuotaWarning,
        };
    }
}
