using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Tenants;

/// <summary>
/// Kiracı için yeniden üretilen Aktivasyon Anahtarını gösterir ve kopyalatır.
/// </summary>
public sealed class ActivationKeyGeneratedViewModel : ViewModelBase
{
    private string tenantTitle = string.Empty;
    private string activationKey = string.Empty;
    private DateTimeOffset issuedAtUtc;
    private string copyStatusMessage = string.Empty;

    /// <summary>
    /// Set by the caller after the dialog is built, so the header is re-announced with it.
    /// </summary>
    public string TenantTitle
    {
        get => tenantTitle;
        set
        {
            if (SetProperty(ref tenantTitle, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    public string HeaderText => $"'{TenantTitle}' kiracısının yeni Aktivasyon Anahtarı";

    public string ActivationKey
    {
        get => activationKey;
        set => SetProperty(ref activationKey, value);
    }

    public DateTimeOffset IssuedAtUtc
    {
        get => issuedAtUtc;
        set
        {
            if (SetProperty(ref issuedAtUtc, value))
            {
                OnPropertyChanged(nameof(IssuedAtDisplay));
            }
        }
    }

    /// <summary>
    /// Shown in local time.
    /// </summary>
    public string IssuedAtDisplay => IssuedAtUtc.LocalDateTime.ToString("dd.MM.yyyy HH:mm");

    public string CopyStatusMessage
    {
        get => copyStatusMessage;
        set => SetProperty(ref copyStatusMessage, value);
    }
}
