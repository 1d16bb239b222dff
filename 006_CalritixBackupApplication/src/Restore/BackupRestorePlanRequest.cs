/*
 * The restore planner's input: an object key, a local path, and the source and target names.
 */
namespace Calritix.Backup.Application.Restore
{
    public sealed record BackupRestorePlanRequest(
     string ObjectKey,
     string LocalFilePath,
     string SourceName,
     string TargetName);
}
