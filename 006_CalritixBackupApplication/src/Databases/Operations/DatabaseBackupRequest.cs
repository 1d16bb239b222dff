/*
 * Describes one database backup to run: the source, the output directory, an optional file-name
 * prefix, native compression, and optional password-based encryption.
 */
using System.Text;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Configuration;

namespace Calritix.Backup.Application.Databases.Operations;

public sealed record DatabaseBackupRequest(
    DatabaseSourceOptions Source,
    string OutputDirectoryPath,
    string? FileNamePrefix = null,
    bool CompressNativeBackup = false,
    string? EncryptionPassword = null,
    /// <summary>Encryption format to use when EncryptionPassword is provided.</summary>
    BackupEncryptionFormat EncryptionFormat = BackupEncryptionFormat.Pbes2Aes)
{
    /// <summary>
    /// Replaces the record's generated member printing, so ToString never writes out the password;
    /// returning true tells the record that members were written.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Source = ");
        builder.Append((object)Source);
        builder.Append(", OutputDirectoryPath = ");
        builder.Append((object)OutputDirectoryPath);
        builder.Append(", FileNamePrefix = ");
        builder.Append((object?)FileNamePrefix);
        builder.Append(", CompressNativeBackup = ");
        builder.Append(CompressNativeBackup.ToString());
        builder.Append(", EncryptionPassword = ");
        // A set password prints as three asterisks and an unset one prints as nothing, so the
        // output shows only whether encryption was requested.
        builder.Append(EncryptionPassword is null ? string.Empty : "***");
        builder.Append(", EncryptionFormat = ");
        builder.Append(EncryptionFormat.ToString());
        return true;
    }
}
