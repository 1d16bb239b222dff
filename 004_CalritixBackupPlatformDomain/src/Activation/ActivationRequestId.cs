/*
 * Typed wrapper around a Guid that identifies an ActivationRequest.
 */
namespace Calritix.Backup.Platform.Domain.Activation;

public readonly record struct ActivationRequestId(Guid Value)
{
    /// <summary>
    /// Each call makes a fresh random Guid.
    /// </summary>
    public static ActivationRequestId New() => new(Guid.NewGuid());

    /// <summary>
    /// Prints only the Guid, not the record's default member listing.
    /// </summary>
    public override string ToString() => Value.ToString();
}
