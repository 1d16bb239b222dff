/*
 * Checks how the planner picks the artifact kind from an object key, and which parts of the
 * request it insists on.
 */
using Calritix.Backup.Application.Restore;

namespace Calritix.Backup.Tests.Application;

public sealed class BackupRestorePlannerTests
{
    [Theory]
    [InlineData("db/muhasebe/2025/full.BAK", BackupRestoreArtifactKind.DatabaseNativeBackup, "Muhasebe")]
    [InlineData("files/belgeler.zip", BackupRestoreArtifactKind.FileSystemArchive, "Muhasebe")]
    [InlineData("files/belgeler.zip.cbenc", BackupRestoreArtifactKind.Unknown, "NAS")]
    public void Plan_kind_comes_from_the_object_key_extension(string objectKey, BackupRestoreArtifactKind kind, string mentioned)
    {
        // Uppercase ".BAK" still counts as a native database backup, and for a ".cbenc" key the
        // kind is Unknown and the advice starts with the target name "NAS" instead of the source.
        var plan = new BackupRestorePlanner().CreatePlan(new BackupRestorePlanRequest(objectKey, "/tmp/indirilen", "Muhasebe", "NAS"));

        Assert.Equal(kind, plan.ArtifactKind);
        Assert.Equal("/tmp/indirilen", plan.LocalFilePath);
        Assert.StartsWith(mentioned, plan.RecommendedAction);
        // Every plan in these cases asks for manual confirmation.
        Assert.True(plan.RequiresManualConfirmation);
    }

    [Fact]
    public void Plan_needs_a_key_and_a_local_path()
    {
        var planner = new BackupRestorePlanner();

        // A key of one space is refused like an empty local path.
        Assert.Throws<InvalidOperationException>(() => planner.CreatePlan(new BackupRestorePlanRequest(" ", "/tmp/a", "s", "t")));
        Assert.Throws<InvalidOperationException>(() => planner.CreatePlan(new BackupRestorePlanRequest("a.zip", "", "s", "t")));
    }
}
