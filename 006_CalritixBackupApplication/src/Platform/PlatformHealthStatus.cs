/*
 * Immutable record pairing a health flag with a descriptive message.
 */
namespace Calritix.Backup.Application.Platform;

public sealed record PlatformHealthStatus(
    bool IsHealthy,
    string Message);
