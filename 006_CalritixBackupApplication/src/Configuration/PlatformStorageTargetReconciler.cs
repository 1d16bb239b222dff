/*
 * Keeps the backup configuration's platform-managed storage target in line with the storage
 * settings carried in activation license claims. If the claims lack an endpoint, bucket, access
 * key, secret key or subscription, it does nothing. Otherwise it loads the configuration from the
 * store and takes the first target marked platform-managed, or creates one. It compares every
 * managed field with the claims. It writes the claim values and saves only when the target is new
 * or at least one field differs.
 */
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.Common.Activation;
using System.Linq;

namespace Calritix.Backup.Application.Configuration;

public sealed class PlatformStorageTargetReconciler(IBackupConfigurationStore configurationStore) : IPlatformStorageTargetReconciler
{
    /// <summary>
    /// Object key layout given to the platform target; it is compared ordinally below, so any
    /// change to this text makes every existing platform target be rewritten and saved.
    /// </summary>
    private const string PlatformObjectKeyTemplate =
        "tenants/{tenantId}/subscriptions/{subscriptionId}/clients/{clientId}/apps/{application}/{sourceCategory}/{sourceName}/{yyyy}-{MM}-{dd}_{runId}/{fileName}";

    public async Task ReconcileAsync(ActivationLicenseClaims claims, CancellationToken cancellationToken = default)
    {
        // Partial storage claims leave the configuration untouched rather than producing a
        // half-filled target.
        if (string.IsNullOrWhiteSpace(claims.StorageServerEndpoint) ||
            string.IsNullOrWhiteSpace(claims.StorageServerBucketName) ||
            string.IsNullOrWhiteSpace(claims.StorageServerAccessKey) ||
            string.IsNullOrWhiteSpace(claims.StorageServerSecretKey) ||
            claims.SubscriptionId is null)
        {
            return;
        }

        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        // If several targets are marked platform-managed, only the first is reconciled and the
        // rest are left as they are.
        var target = configuration.StorageTargets.FirstOrDefault(static target => target.IsPlatformManaged);
        var isNew = target is null;
        if (target is null)
        {
            target = new StorageTargetOptions
            {
                Name = "Platform Depolama",
                IsEnabled = true,
                IsPlatformManaged = true
            };
        }

        // A claim with no SSL value counts as SSL on, both for the comparison and for the stored
        // value.
        var useSsl = claims.StorageServerUseSsl ?? true;
        var tenantId = claims.TenantId.ToString();
        var subscriptionId = claims.SubscriptionId.Value.ToString();
        // With no machine id the client id is an empty string, so a stored empty value still
        // counts as matching.
        var clientId = claims.TenantMachineId?.ToString() ?? string.Empty;
        // Skip the save only for an existing target whose fields all match exactly; any single
        // difference, including a missing Transfer block, falls through and rewrites all managed
        // fields.
        if (!isNew &&
            target.Provider == StorageProviderKind.CalritixMinio &&
            string.Equals(target.S3Compatible.ServiceUrl, claims.StorageServerEndpoint, StringComparison.Ordinal) &&
            string.Equals(target.S3Compatible.BucketName, claims.StorageServerBucketName, StringComparison.Ordinal) &&
            string.Equals(target.S3Compatible.AccessKeyId, claims.StorageServerAccessKey, StringComparison.Ordinal) &&
            string.Equals(target.S3Compatible.SecretAccessKey, claims.StorageServerSecretKey, StringComparison.Ordinal) &&
            target.S3Compatible.UseSsl == useSsl &&
            target.S3Compatible.ForcePathStyle &&
            string.Equals(target.ObjectKey.Template, PlatformObjectKeyTemplate, StringComparison.Ordinal) &&
            target.ObjectKey.UseTenantPartition &&
            string.Equals(target.ObjectKey.TenantId, tenantId, StringComparison.Ordinal) &&
            string.Equals(target.ObjectKey.SubscriptionId, subscriptionId, StringComparison.Ordinal) &&
            string.Equals(target.ObjectKey.ClientId, clientId, StringComparison.Ordinal) &&
            target.Transfer is not null)
        {
            return;
        }

        target.Provider = StorageProviderKind.CalritixMinio;
        target.S3Compatible.ServiceUrl = claims.StorageServerEndpoint;
        target.S3Compatible.BucketName = claims.StorageServerBucketName;
        target.S3Compatible.AccessKeyId = claims.StorageServerAccessKey;
        target.S3Compatible.SecretAccessKey = claims.StorageServerSecretKey;
        target.S3Compatible.UseSsl = useSsl;
        target.S3Compatible.ForcePathStyle = true;
        target.ObjectKey.Template = PlatformObjectKeyTemplate;
        target.ObjectKey.UseTenantPartition = true;
        target.ObjectKey.TenantId = tenantId;
        target.ObjectKey.SubscriptionId = subscriptionId;
        target.ObjectKey.ClientId = clientId;
        // Existing transfer settings are kept; provider defaults are filled in only when none are
        // present.
        target.Transfer ??= new StorageTargetDefaultsOptions().GetTransferDefaults(target.Provider);
        // An existing target was changed in place inside the loaded configuration, so only a new
        // one needs adding.
        if (isNew) configuration.StorageTargets.Add(target);

        // One save writes the whole configuration, whether a target was added or updated.
        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
    }
}
