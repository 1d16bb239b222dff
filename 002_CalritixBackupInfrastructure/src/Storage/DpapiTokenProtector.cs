/*
 * Wraps LocalSecretProtector with a fixed purpose string to protect and restore text values.
 */
using Calritix.Platform.Common.Security;

namespace Calritix.Backup.Infrastructure.Storage;

/// <summary>
/// With error set to true, any reference to this class fails to compile.
/// </summary>
[Obsolete(
    "Kullanmayın - Ui ile servis farklı hesaplarda çalıştığı için çözülemez. Token'lar şifreli backup-settings.enc içinde saklanıyor.",
    error: true)]
public static class DpapiTokenProtector
{
    private const string Purpose = "Calritix.Backup.Storage.RefreshToken.v1";

    public static string Protect(string plaintext)
    {
        ArgumentNullException.ThrowIfNull(plaintext);
        return LocalSecretProtector.Protect(Purpose, plaintext);
    }

    public static string Unprotect(string protectedValueBase64)
    {
        ArgumentNullException.ThrowIfNull(protectedValueBase64);
        return LocalSecretProtector.Unprotect(Purpose, protectedValueBase64);
    }
}
