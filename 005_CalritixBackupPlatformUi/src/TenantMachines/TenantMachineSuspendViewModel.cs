/*
 * Holds the state of a dialog that switches a machine between active and passive. TargetIsActive
 * drives the title, header, button label and preselected reason, and MachineName feeds the header.
 * Validate checks the chosen reason and note before the dialog accepts. Reasons are fixed
 * value/label pairs: the value is what the code compares, the label is what ToString returns.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.TenantMachines;

public sealed record TenantMachineStatusReasonOption(string Value, string Label)
{
    /// <summary>
    /// Returning Label lets a list control that renders items through ToString show the text
    /// instead of the record's generated form.
    /// </summary>
    public override string ToString() => Label;
}

public sealed class TenantMachineSuspendViewModel : ViewModelBase
{
    private string machineName = string.Empty;

    /// <summary>
    /// Set by the caller after the dialog is built, so the header is re-announced with it.
    /// </summary>
    public string MachineName
    {
        get => machineName;
        set
        {
            if (SetProperty(ref machineName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>
    /// Order matters: entry 0 is the fallback in TargetIsActive. The values Reactivated,
    /// TemporarySuspension and Other are matched literally elsewhere in this class.
    /// </summary>
    public IReadOnlyList<TenantMachineStatusReasonOption> ReasonOptions { get; } =
    [
        new("Reactivated", "Yeniden Aktifleştirme"),
        new("DeviceLostOrStolen", "Cihaz Kaybı/Çalıntı"),
        new("SecurityConcern", "Güvenlik Endişesi"),
        new("DeviceRetired", "Cihaz Emekliye Ayrıldı"),
        new("SeatLimitExceeded", "Koltuk/Kota Sınırı Aşıldı"),
        new("TemporarySuspension", "Geçici Askıya Alma"),
        new("Other", "Diğer")
    ];

    private TenantMachineStatusReasonOption selectedReason;

    public TenantMachineSuspendViewModel()
    {
        // This is assigned here because a field initializer cannot read the instance list; the
        // dialog starts on the suspension reason, since deactivating is the default direction.
        selectedReason = ReasonOptions.First(o => o.Value == "TemporarySuspension");
    }

    private bool targetIsActive;

    /// <summary>
    /// false → pasif yap penceresi (varsayılan); true → aktif yap penceresi.
    /// Başlık, gerekçe seçimi buna göre uyarlanır.
    /// </summary>
    public bool TargetIsActive
    {
        get => targetIsActive;
        set
        {
            // Returning on an unchanged value keeps the current reason; only a real flip resets
            // SelectedReason.
            if (!SetProperty(ref targetIsActive, value))
            {
                return;
            }
            OnPropertyChanged(nameof(HeaderText));
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(ActionButtonLabel));
            // Example: setting true selects Reactivated, and setting false again selects
            // TemporarySuspension, discarding any reason the user picked. The fallback to entry 0
            // applies only if the sought value is absent.
            SelectedReason = ReasonOptions.FirstOrDefault(o =>
                o.Value == (value ? "Reactivated" : "TemporarySuspension")) ?? ReasonOptions[0];
        }
    }

    public string WindowTitle => TargetIsActive ? "Makineyi Aktif Et" : "Makineyi Pasif Et";

    public string HeaderText => TargetIsActive
        ? $"'{MachineName}' makinesini aktif yapmak üzeresiniz"
        : $"'{MachineName}' makinesini pasif yapmak üzeresiniz";

    public string ActionButtonLabel => TargetIsActive ? "Aktif Et" : "Pasif Et";

    public TenantMachineStatusReasonOption SelectedReason
    {
        get => selectedReason;
        set => SetProperty(ref selectedReason, value);
    }

    private string? note;

    public string? Note
    {
        get => note;
        set => SetProperty(ref note, value);
    }

    private string? validationMessage;

    public string? ValidationMessage
    {
        get => validationMessage;
        set
        {
            if (SetProperty(ref validationMessage, value))
            {
                // HasValidationMessage is computed, so it has to be announced here whenever the
                // message changes.
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool Validate()
    {
        // The setter accepts null despite the non-nullable type, so this case is checked before
        // Value is read.
        if (SelectedReason is null)
        {
            ValidationMessage = "Bir gerekçe seçin.";
            return false;
        }

        // Only the Other reason requires a note; whitespace-only text counts as empty.
        if (SelectedReason.Value == "Other" && string.IsNullOrWhiteSpace(Note))
        {
            ValidationMessage = "\"Diğer\" seçildiğinde not zorunludur.";
            return false;
        }

        // Clearing the message on success hides an error left by an earlier failed attempt.
        ValidationMessage = null;
        return true;
    }
}
