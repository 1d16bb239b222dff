using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.TenantUsers;

/// <summary>
/// Kiracı kullanıcısını aktif/pasif yapma penceresinin ViewModel'i: gerekçe, not ve aktif yaparken
/// isteğe bağlı olarak kullanıcı limiti tanımlı bir abonelik seçimi.
/// </summary>
public sealed class TenantUserSuspendViewModel : ViewModelBase
{
    private string fullName = string.Empty;
    private bool targetIsActive;
    private TenantUserStatusReasonOption selectedReason;
    private string? note;
    private IReadOnlyList<SubscriptionRow> subscriptionOptions = Array.Empty<SubscriptionRow>();
    private SubscriptionRow? selectedSubscription;
    private string? validationMessage;

    public TenantUserSuspendViewModel()
    {
        // A field initializer cannot read the instance list; the dialog starts on the suspension
        // reason, since deactivating is the default direction.
        selectedReason = ReasonOptions.First(o => o.Value == "TemporarySuspension");
    }

    /// <summary>
    /// The values match the domain's TenantUserStatusChangeReason names.
    /// </summary>
    public IReadOnlyList<TenantUserStatusReasonOption> ReasonOptions { get; } =
    [
        new("Reactivated", "Yeniden Aktifleştirme"),
        new("EmploymentEnded", "İşten Ayrılma"),
        new("SecurityConcern", "Güvenlik Endişesi"),
        new("SeatLimitExceeded", "Koltuk/Kota Sınırı Aşıldı"),
        new("TemporarySuspension", "Geçici Askıya Alma"),
        new("LegalOrRegulatoryOrder", "Yasal/Resmi Merci Kararı"),
        new("Other", "Diğer")
    ];

    /// <summary>
    /// Set by the caller after the dialog is built, so the header is re-announced with it.
    /// </summary>
    public string FullName
    {
        get => fullName;
        set
        {
            if (SetProperty(ref fullName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>
    /// Kullanıcının kiracısı; abonelik seçenekleri bu kiracıya göre süzülerek verilir.
    /// </summary>
    public string TenantId { get; set; } = string.Empty;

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

    public string WindowTitle => TargetIsActive ? "Kullanıcıyı Aktif Et" : "Kullanıcıyı Pasif Et";

    public string HeaderText => TargetIsActive
        ? $"'{FullName}' kullanıcısını aktif yapmak üzeresiniz"
        : $"'{FullName}' kullanıcısını pasif yapmak üzeresiniz";

    public string ActionButtonLabel => TargetIsActive ? "Aktif Et" : "Pasif Et";

    public TenantUserStatusReasonOption SelectedReason
    {
        get => selectedReason;
        set => SetProperty(ref selectedReason, value);
    }

    public string? Note
    {
        get => note;
        set => SetProperty(ref note, value);
    }

    /// <summary>
    /// Aktif yaparken bağlanabilecek abonelikler (aynı kiracının, kullanıcı limiti tanımlı, aktif
    /// abonelikleri). Boş listede bağlantı seçilemez, aktifleştirme yine yapılabilir.
    /// </summary>
    public IReadOnlyList<SubscriptionRow> SubscriptionOptions
    {
        get => subscriptionOptions;
        set
        {
            if (SetProperty(ref subscriptionOptions, value))
            {
                SelectedSubscription = null;
                OnPropertyChanged(nameof(HasSubscriptionOptions));
            }
        }
    }

    public bool HasSubscriptionOptions => SubscriptionOptions.Count > 0;

    /// <summary>
    /// Null means the user is activated without linking a subscription.
    /// </summary>
    public SubscriptionRow? SelectedSubscription
    {
        get => selectedSubscription;
        set => SetProperty(ref selectedSubscription, value);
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
