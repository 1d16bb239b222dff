using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.PlatformUsers;

/// <summary>Kullanici silme teyit diyalogunun ViewModel'i (kalici kayit silme).</summary>
public sealed class PlatformUserDeleteViewModel : ViewModelBase
{
    /// <summary>
    /// Assigned before the dialog is shown; the header reads it only when evaluated.
    /// </summary>
    public string UserDisplayName { get; set; } = string.Empty;

    /// <summary>Diyalog basligi ("'<u>' kullanicisini kalici olarak silmek uzeresiniz").</summary>
    public string HeaderText => $"'{UserDisplayName}' kullanıcısını KALICI olarak silmek üzeresiniz";
}
