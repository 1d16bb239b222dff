/*
 * Immutable result of a connection test, holding a success flag and a message.
 */
namespace Calritix.Backup.Platform.Ui.Services;

public sealed record StorageServerConnectionTestResult(bool Success, string Message);
