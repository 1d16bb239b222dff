/*
 * Builds a restore plan from a request by checking the required fields, inferring the artifact
 * kind from the object key's file extension, and choosing an advice message for that kind. The
 * plan keeps the request's local path unchanged and always requires manual confirmation.
 */
using System;
using System.IO;

namespace Calritix.Backup.Application.Restore
{
    public sealed class BackupRestorePlanner : IBackupRestorePlanner
    {
        public BackupRestorePlan CreatePlan(BackupRestorePlanRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            // Null, empty or whitespace-only keys are rejected, because the key's extension
            // decides the artifact kind.
            if (string.IsNullOrWhiteSpace(request.ObjectKey))
            {
                throw new InvalidOperationException("Restore planı için object key zorunlu.");
            }

            if (string.IsNullOrWhiteSpace(request.LocalFilePath))
            {
                throw new InvalidOperationException("Restore planı için yerel dosya yolu zorunlu.");
            }

            var artifactKind = ResolveArtifactKind(request.ObjectKey);

            var recommendedAction = CreateRecommendedAction(
                artifactKind,
                request.SourceName,
                request.TargetName);

            return new BackupRestorePlan(
                artifactKind,
                request.LocalFilePath,
                recommendedAction,
                true);
        }

        private static BackupRestoreArtifactKind ResolveArtifactKind(string objectKey)
        {
            // The match ignores case, so "db/Nightly.BAK" yields ".bak", which maps to a native
            // database backup. A key with no extension yields an empty string, which maps to
            // Unknown.
            var extension = Path.GetExtension(objectKey).ToLowerInvariant();

            return extension switch
            {
                ".bak" => BackupRestoreArtifactKind.DatabaseNativeBackup,
                ".zip" => BackupRestoreArtifactKind.FileSystemArchive,
                _ => BackupRestoreArtifactKind.Unknown
            };
        }

        private static string CreateRecommendedAction(
            BackupRestoreArtifactKind artifactKind,
            string sourceName,
            string targetName)
        {
            // Known kinds put the source name into the message, while Unknown uses the target
            // name. Neither name is checked, so a null name leaves a blank in the text.
            return artifactKind switch
            {
                BackupRestoreArtifactKind.DatabaseNativeBackup
                    => $"{sourceName} için veritabanı restore sihirbazı açılmadan önce dosya yerel alana indirilmeli.",

                BackupRestoreArtifactKind.FileSystemArchive
                    => $"{sourceName} için dosya arşivi açma/geri yükleme hedef klasörü ayrıca seçilmeli.",

                _
                    => $"{targetName} hedefindeki artefact türü otomatik anlaşılamadı; manuel doğrulama gerekli."
            };
        }
    }
}
