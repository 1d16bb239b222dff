/*
 * Asks for one backup job to run. By default the run is not manual, has no requester and does not
 * resume.
 */
namespace Calritix.Backup.Application.Scheduling
{
    public sealed record BackupJobRunRequest(
        string JobId,
        bool IsManualRun = false,
        string? RequestedBy = null,
        bool ResumeIfAvailable = false);
}
