/*
 * Reports a database listing's outcome: a success flag, a message and the database names found.
 */
namespace Calritix.Backup.Application.Databases.Operations;

/// <summary>
/// Result of a database listing operation.
/// </summary>
public sealed record DatabaseListResult(
    bool Succeeded,
    string Message,
    IReadOnlyList<string> Databases)
{
    public static DatabaseListResult Success(
        IReadOnlyList<string> databases,
        string message = "")
        => new(true, message, databases);

    /// <summary>
    /// Failure supplies an empty array, not null, so Databases can be enumerated after any failure.
    /// </summary>
    public static DatabaseListResult Failure(string message)
        => new(false, message, Array.Empty<string>());
}
