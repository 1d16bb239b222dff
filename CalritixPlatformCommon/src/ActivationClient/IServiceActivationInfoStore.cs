namespace Calritix.Platform.ActivationClient;

/// <summary>
/// Reads what the service recorded when it was activated.
/// </summary>
public interface IServiceActivationInfoStore
{
    /// <summary>Null when the service has not been activated or the record cannot be read.</summary>
    ServiceActivationInfo? TryRead();
}

/// <summary>
/// The activation record of a service; ActivatedUserEmail is the account that activated it.
/// </summary>
public sealed record ServiceActivationInfo(string? ActivatedUserEmail, DateTimeOffset? ActivatedAtUtc = null);
