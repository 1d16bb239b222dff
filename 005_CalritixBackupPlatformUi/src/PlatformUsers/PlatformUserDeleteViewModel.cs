using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.PlatformUsers;

/// <summary>Kullanici silme teyit diyalogunun ViewModel'i (kalici kayit silme).</summary>
public sealed class PlatformUserDeleteViewModel : ViewModelBase
{
    private string userDisplayName = string.Empty;

    /// <summary>
    /// Assigned before the dialog is shown; the setter re-announces the header.
    /// </summary>
    public string UserDisplayName
    {
        get => userDisplayName;
        set
        {
            if (SetProperty(ref userDisplayName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>Diyalog basligi ("'<u>' kullanicisini kalici olarak silmek uzeresiniz").</summary>
    public string HeaderText => $"'{UserDisplayName}' kullanıcısını KALICI olarak silmek üzeresiniz";
}
