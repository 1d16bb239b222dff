/*
 * Backs the dialog that switches a storage server between active and inactive. It holds the target
 * state, a reason from a fixed list, a free note and a validation message. TargetIsActive drives
 * the title, header and button label, and resets the reason to the matching default whenever it
 * changes. Validate returns false and leaves a message set when no reason is chosen, or when
 * "Other" has no note.
 */
using System.Collections.Generic;
using System.Linq;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerStatusViewModel : ViewModelBase
{
    public StorageServerStatusViewModel()
    {
        // Starts on the deactivation default, matching the initial inactive target, so a reason is
        // selected before TargetIsActive is ever set; that setter only changes the reason when the
        // value actually changes.
        selectedReason = ReasonOptions.FirstOrDefault(o => o.Value == "MaintenanceRequired") ?? ReasonOptions[0];
    }

    private StorageServerStatusReasonOption selectedReason;
    private string note = string.Empty;
    private string? validationMessage;
    private bool targetIsActive;

    private string serverName = string.Empty;

    public string ServerName
    {
        get => serverName;
        set
        {
            if (SetProperty(ref serverName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>
    /// The property initializer runs before the constructor body, so the constructor can search
    /// this list. The first entry is the fallback when a lookup finds nothing.
    /// </summary>
    public IReadOnlyList<StorageServerStatusReasonOption> ReasonOptions { get; } =
    [
        new("Reactivated", "Yeniden Aktifleştirme"),
        new("MaintenanceRequired", "Bakım Gerekiyor"),
        new("CapacityExhausted", "Kapasite Doldu"),
        new("SecurityConcern", "Güvenlik Endişesi"),
        new("Decommissioned", "Hizmet Dışı Bırakıldı"),
        new("Other", "Diğer")
    ];

    public bool TargetIsActive
    {
        get => targetIsActive;
        set
        {
            if (SetProperty(ref targetIsActive, value))
            {
                OnPropertyChanged(nameof(HeaderText));
                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged(nameof(ActionButtonLabel));
                // Overwrites any earlier choice, so a saved reason must be set after the target.
                // True selects "Reactivated" and false selects "MaintenanceRequired".
                SelectedReason = ReasonOptions.FirstOrDefault(o => o.Value == (value ? "Reactivated" : "MaintenanceRequired"))
                                 ?? ReasonOptions[0];
            }
        }
    }

    public string WindowTitle => TargetIsActive ? "Sunucuyu Aktif Et" : "Sunucuyu Pasif Et";

    /// <summary>
    /// Built from ServerName when read; re-announced when ServerName or TargetIsActive changes.
    /// </summary>
    public string HeaderText =>
        TargetIsActive
            ? $"'{ServerName}' depolama sunucusunu aktif yapmak üzeresiniz"
            : $"'{ServerName}' depolama sunucusunu pasif yapmak üzeresiniz";

    public string ActionButtonLabel => TargetIsActive ? "Aktif Et" : "Pasif Et";

    public StorageServerStatusReasonOption SelectedReason
    {
        get => selectedReason;
        set => SetProperty(ref selectedReason, value);
    }

    public string Note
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

    /// <summary>
    /// A message of only spaces counts as no message.
    /// </summary>
    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool Validate()
    {
        if (SelectedReason is null)
        {
            ValidationMessage = "Bir gerekçe seçin.";
            return false;
        }

        // A note is needed only for "Other", and a note of only spaces counts as empty.
        if (SelectedReason.Value == "Other" && string.IsNullOrWhiteSpace(Note))
        {
            ValidationMessage = "\"Diğer\" seçildiğinde not zorunludur.";
            return false;
        }

        // Clears any earlier message, so HasValidationMessage becomes false.
        ValidationMessage = null;
        return true;
    }
}
