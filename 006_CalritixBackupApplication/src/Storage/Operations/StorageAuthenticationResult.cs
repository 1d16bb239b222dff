/*
 * Holds the outcome of an authentication attempt: a success flag, a message, and an optional
 * account label, access and refresh tokens and expiry time.
 */
namespace Calritix.Backup.Application.Storage.Operations;

public sealed record StorageAuthenticationResult(
    bool Succeeded,
    string Message,
    string? AccountLabel = null,
    string? AccessToken = null,
    string? RefreshToken = null,
    DateTimeOffset? ExpiresAtUtc = null)
{
    /// <summary>
    /// Sets Succeeded to true and passes each value through as given, nulls included; the message
    /// falls back to a fixed text when omitted.
    /// </summary>
    public static StorageAuthenticationResult Success(
        string? accountLabel,
        string? accessToken,
        string? refreshToken,
        DateTimeOffset? expiresAtUtc,
        string message = "Bağlantı başarılı.")
    {
        return new StorageAuthenticationResult(
            Succeeded: true,
            Message: message,
            AccountLabel: accountLabel,
            AccessToken: accessToken,
            RefreshToken: refreshToken,
            ExpiresAtUtc: expiresAtUtc);
    }

    /// <summary>
    /// Sets every optional field to null, so a failed result carries no label or tokens.
    /// </summary>
    public static StorageAuthenticationResult Failure(string message)
    {
        return new StorageAuthenticationResult(
            Succeeded: false,
            Message: message,
            AccountLabel: null,
            AccessToken: null,
            RefreshToken: null,
            ExpiresAtUtc: null);
    }
}
