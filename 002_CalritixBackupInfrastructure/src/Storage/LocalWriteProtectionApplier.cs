using System.Security.AccessControl;
using System.Security.Principal;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Infrastructure.Storage;

/// <summary>
/// Yerel bir yedek dosyasına yazma koruması uygular.
/// <para>
/// • Dosya salt-okunur işaretlenir; kalıtım kapatılarak Local System ve Administrators'a tam
/// denetim, Everyone'a yalnızca okuma/çalıştırma izni verilir.<br/>
/// • <see cref="StorageImmutabilityMode.WriteOnceReadMany"/> — ek olarak Everyone için yazma,
/// ekleme, öznitelik değiştirme, silme, izin değiştirme ve sahiplik alma açıkça reddedilir.
/// </para>
/// </summary>
internal static class LocalWriteProtectionApplier
{
    /// <summary>Koruma başarıyla uygulandıysa null; aksi halde kullanıcıya gösterilecek uyarı metni.</summary>
    public static string? Apply(string filePath, StorageImmutabilityMode mode)
    {
        // Returning null here means "nothing to warn about", the same as a successful apply.
        if (mode == StorageImmutabilityMode.Disabled)
        {
            return null;
        }

        try
        {
            // Existing attributes are kept; only the ReadOnly bit is added.
            var attributes = File.GetAttributes(filePath);
            File.SetAttributes(filePath, attributes | FileAttributes.ReadOnly);

            var fileInfo = new FileInfo(filePath);
            // A new FileSecurity replaces the whole ACL. Protecting it with preserveInheritance
            // false drops every inherited entry, so only the rules added below remain.
            var security = new FileSecurity();
            security.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);

            var service = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            var administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            security.AddAccessRule(new FileSystemAccessRule(service, FileSystemRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new FileSystemAccessRule(administrators, FileSystemRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.ReadAndExecute, AccessControlType.Allow));
            // Deny entries are evaluated before allow entries, so Everyone is blocked even where
            // another entry would grant these rights. Administrators and Local System are members
            // of Everyone, so they are blocked too.
            if (mode == StorageImmutabilityMode.WriteOnceReadMany)
            {
                security.AddAccessRule(new FileSystemAccessRule(
                    everyone,
                    FileSystemRights.CreateFiles | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership,
                    AccessControlType.Deny));
            }

            fileInfo.SetAccessControl(security);
            return null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or PlatformNotSupportedException or NotSupportedException)
        {
            return "yazma koruması uygulanamadı - " + exception.Message + ". Hedef dosya sisteminin NTFS erişim denetim listelerini (ACL) desteklediğinden ve servis hesabının izin değiştirme yetkisi olduğundan emin olun.";
        }
    }
}
