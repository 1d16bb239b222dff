/*
 * Thrown by domain code when an input or rule check fails.
 */
namespace Calritix.Backup.Platform.Domain.Common;

public sealed class DomainException : Exception
{
    public DomainException(string message) : base(message)
    {
    }
}
