/*
 * Backs the confirmation dialog for permanently removing a blacklist entry: it shows the entry in
 * a header and requires a non-blank reason before IsValid turns true.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Blacklist;

public sealed class BlacklistDeleteViewModel : ViewModelBase
{
    private string validationMessage = null!;
    private bool isValid;
    private string reason = string.Empty;

    private string entryDisplay = string.Empty;

    /// <summary>
    /// Set by the caller after the dialog is built, so the header is re-announced with it.
    /// </summary>
    public string EntryDisplay
    {
        get => entryDisplay;
        set
        {
            if (SetProperty(ref entryDisplay, value))
            {
                // HeaderText is computed from EntryDisplay, so its change must be announced here
                // for bindings to refresh.
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    public string HeaderText => $"'{EntryDisplay}' kaydını kara listeden KALICI olarak silmek üzeresiniz";

    public string Reason
    {
        get => reason;
        set { if (SetProperty(ref reason, value)) Revalidate(); }
    }

    public string ValidationMessage
    {
        get => validationMessage;
        private set
        {
            // HasValidationMessage is derived, so it is re-announced only when the message
            // actually changes.
            if (SetProperty(ref validationMessage, value))
                OnPropertyChanged(nameof(HasValidationMessage));
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    /// <summary>
    /// Running the check at construction starts the dialog invalid, with the reason-required
    /// message showing before any input.
    /// </summary>
    public BlacklistDeleteViewModel() => Revalidate();

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        if (string.IsNullOrWhiteSpace(Reason))
        {
            SetValidation("Kara listeden çıkarma sebebi zorunludur.");
            return;
        }

        // A whitespace-only reason counts as missing, and any other text clears the message.
        SetValidation(null);
    }

    private void SetValidation(string message)
    {
        ValidationMessage = message;
        IsValid = message == null;
    }
}
