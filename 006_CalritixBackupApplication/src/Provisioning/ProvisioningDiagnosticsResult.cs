/*
 * Bundles the outcome of a provisioning diagnostics check: a success flag, whether the file
 * exists, its path, the error text, and the email and storage settings.
 */
namespace Calritix.Backup.Application.Provisioning
{
    public sealed record ProvisioningDiagnosticsResult(
    bool Success,
    bool FileExists,
    string FilePath,
    string ErrorMessage,
    ProvisioningEmailSettings Email,
    ProvisioningStorageSettings Storage);
}
