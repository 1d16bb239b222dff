using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

/// <summary>
/// Bir depolama sunucusunu aktiflik duruma geçirme penceresinin ViewModel'i.
/// Pasife alınırken açıklama, devreden çıkma nedenini kapsar.
/// </summary>
public sealed class StorageServerStatusViewModel : ViewModelBase
{
    /// <summary>Hangi sunucu için işlem yapılacağını göstermek üzere pencereye atanır.</summary>
    public string ServerName { get; set; } = string.Empty;

    /// <summary>Pasife alırken seçilebilen nedenler; pencereye kaynaktan gelir.</summary>
    public IReadOnlyList<StorageServerStatusReasonOption> ReasonOptions { get; set; } =
        Array.Empty<StorageServerStatusReasonOption>();

    /// <summary>
    /// Title and button name the action to take, which is the opposite of the current state: an
    /// active server offers deactivation.
    /// </summary>
    public string WindowTitle => CurrentIsActive ? "Pasifleştir" : "Aktifleştir";

    /// <summary>
    /// ServerName raises no change notification, so it must be set before the window binds.
    /// </summary>
    public string HeaderText => $"'{ServerName}' durumu";

    public string ConfirmButtonText => CurrentIsActive ? "Pasifleştir" : "Aktifleştir";

    public string DescriptionPlaceholder => CurrentIsActive
        ? "Pasife alma nedeni ve ilgili açıklamaları girin"
        : "Aktifleştirme notu girin";

    private string description = string.Empty;
    public string Description
    {
        get => description;
        set => SetProperty(ref description, value);
    }


    private StorageServerStatusReasonOption? selectedReason;
    public StorageServerStatusReasonOption? SelectedReason
    {
        get => selectedReason;
        set => SetProperty(ref selectedReason, value);
    }

    private bool currentIsActive;
    /// <summary>Mevcut durum; başlık, buton metni ve neden seçiminin zorunluluğunu belirler.</summary>
    public bool CurrentIsActive
    {
        get => currentIsActive;
        set
        {
            if (SetProperty(ref currentIsActive, value))
            {
                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged(nameof(ConfirmButtonText));
                OnPropertyChanged(nameof(DescriptionPlaceholder));
            }
        }
    }

    private string? validationMessage;
    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    /// <summary>
    /// Pasife alırken neden zorunludur; aktifleştirirken seçim opsiyoneldir,
    /// seçildiyse yine de sunucunun güncel denetim notu olarak kaydedilir.
    /// </summary>
    public bool Validate()
    {
        // Only deactivation requires a reason. Description is never checked and may stay empty in
        // either direction.
        if (CurrentIsActive && SelectedReason is null)
        {
            ValidationMessage = "Pasife almak için bir neden seçilmelidir.";
            return false;
        }

        // Clears any earlier message once the check passes.
        ValidationMessage = null;
        return true;
    }
}
