/*
 * Guid key for activation documents; ToString prints just the Guid.
 */
namespace Calritix.Backup.Platform.Domain.Activation;

public readonly record struct ActivationDocumentId(Guid Value)
{
    public static ActivationDocumentId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}
