/*
 * Records the outcome of one connection test as an immutable record, created through two factories
 * that set Succeeded.
 */
namespace Calritix.Backup.Application.Databases.Operations;

/// <summary>
/// Result of a single database connection test.
/// </summary>
public sealed record DatabaseConnectionTestResult(
    bool Succeeded,
    string Message = "",
    string? ServerVersion = null)
{
    public static DatabaseConnectionTestResult Success(string message = "", string? serverVersion = null)
        => new(true, message, serverVersion);

    /// <summary>
    /// Failure discards any server version, leaving it null.
    /// </summary>
    public static DatabaseConnectionTestResult Failure(string message)
        => new(false, message, null);
}
