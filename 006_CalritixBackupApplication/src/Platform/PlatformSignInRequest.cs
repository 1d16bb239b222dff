/*
 * Sign-in credentials; ForceSignOutExistingSession is false unless the caller sets it.
 */
namespace Calritix.Backup.Application.Platform;

public sealed record PlatformSignInRequest(
    string EmailAddress,
    string Password,
    bool ForceSignOutExistingSession = false);
