namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Raporlarda tenant seçmek için kullanılan tekrar kullanılabilir tenant seçeneği.
/// </summary>
public sealed record TenantOption(Guid TenantId, string Title)
{
    /// <summary>
    /// WPF lists and combo boxes fall back to ToString when no display member is set, so they show
    /// Title.
    /// </summary>
    public override string ToString() => Title;
}
