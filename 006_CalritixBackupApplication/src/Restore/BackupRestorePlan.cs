/*
 * The restore planner's result: the artifact kind, the local file, the advice text, and a
 * manual-confirmation flag that defaults to true.
 */
namespace Calritix.Backup.Application.Restore
{
    public sealed record BackupRestorePlan(
     BackupRestoreArtifactKind ArtifactKind,
     string LocalFilePath,
     string RecommendedAction,
     bool RequiresManualConfirmation = true);
}
