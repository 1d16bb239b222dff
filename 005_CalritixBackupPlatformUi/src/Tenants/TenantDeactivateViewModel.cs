using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Tenants;

public sealed record TenantStatusReasonOption(string Value, string Label)
{
    /// <summary>
    /// Lists without an item template show the label instead of the record's default text.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>
/// Kiracıyı aktif/pasif yapma penceresinin ViewModel'i: gerekçe ve not. Gerekçe değerleri domain
/// TenantStatusChangeReason adlarıdır.
/// </summary>
public sealed class TenantDeactivateViewModel : ViewModelBase
{
    private string tenantTitle = string.Empty;
    private bool targetIsActive;
    private TenantStatusReasonOption selectedReason;
    private string? note;
    private string? validationMessage;

    public TenantDeactivateViewModel()
    {
        // A field initializer cannot read the instance list; the dialog starts on the suspension
        // reason, since deactivating is the default direction.
        selectedReason = ReasonOptions.First(o => o.Value == "TemporarySuspension");
    }

    public IReadOnlyList<TenantStatusReasonOption> ReasonOptions { get; } =
    [
        new("Reactivated", "Yeniden Aktifleştirme"),
        new("PaymentOverdue", "Ödeme Gecikmesi"),
        new("ContractEnded", "Sözleşme Feshi"),
        new("TemporarySuspension", "Geçici Askıya Alma"),
        new("LegalOrRegulatoryOrder", "Yasal/Resmi Merci Kararı"),
        new("Other", "Diğer")
    ];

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

    /// <summary>
    /// false → pasif yap penceresi (varsayılan); true → aktif yap penceresi.
    /// </summary>
    public bool TargetIsActive
    {
        get => targetIsActive;
        set
        {
            if (!SetProperty(ref targetIsActive, value))
            {
                return;
            }

            OnPropertyChanged(nameof(HeaderText));
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(ActionButtonLabel));
            // Switching direction preselects the matching reason.
            SelectedReason = ReasonOptions.FirstOrDefault(o =>
                o.Value == (value ? "Reactivated" : "TemporarySuspension")) ?? ReasonOptions[0];
        }
    }

    public string WindowTitle => TargetIsActive ? "Kiracıyı Aktif Et" : "Kiracıyı Pasif Et";

    public string HeaderText => TargetIsActive
        ? $"'{TenantTitle}' kiracısını aktif yapmak üzeresiniz"
        : $"'{TenantTitle}' kiracısını pasif yapmak üzeresiniz";

    public string ActionButtonLabel => TargetIsActive ? "Aktif Et" : "Pasif Et";

    public TenantStatusReasonOption SelectedReason
    {
        get => selectedReason;
        set => SetProperty(ref selectedReason, value);
    }

    public string? Note
    {
        get => note;
        set => SetProperty(ref note, value);
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        set
        {
            if (SetProperty(ref validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool Validate()
    {
        if (SelectedReason is null)
        {
            ValidationMessage = "Bir gerekçe seçin.";
            return false;
        }

        // A note of only whitespace counts as empty.
        if (SelectedReason.Value == "Other" && string.IsNullOrWhiteSpace(Note))
        {
            ValidationMessage = "\"Diğer\" seçildiğinde not zorunludur.";
            return false;
        }

        ValidationMessage = null;
        return true;
    }
}
