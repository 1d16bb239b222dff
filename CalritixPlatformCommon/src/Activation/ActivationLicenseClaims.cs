namespace Calritix.Platform.Common.Activation;

/// <summary>
/// Claims carried by an activation licence: the tenant, subscription and machine it was issued to
/// and, when the subscription includes platform storage, the S3 server to back up to.
/// </summary>
public sealed class ActivationLicenseClaims
{
    public Guid TenantId { get; set; }

    public Guid? SubscriptionId { get; set; }

    public Guid? TenantMachineId { get; set; }

    public string? StorageServerEndpoint { get; set; }

    public string? StorageServerBucketName { get; set; }

    public string? StorageServerAccessKey { get; set; }

    public string? StorageServerSecretKey { get; set; }

    /// <summary>Null means the licence does not say; callers treat that as SSL on.</summary>
    public bool? StorageServerUseSsl { get; set; }
}
