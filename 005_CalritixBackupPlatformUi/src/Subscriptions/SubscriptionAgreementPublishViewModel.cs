/*
 * Form state for publishing a new agreement version, with live validation. Changing the label or
 * the text re-runs the check, which updates IsValid and the single ValidationMessage shown; the
 * dialog calls Validate once more before it closes.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class SubscriptionAgreementPublishViewModel : ViewModelBase
{
    private string validationMessage;
    private bool isValid;
    private string versionLabel = string.Empty;
    private string text = string.Empty;
    /// <summary>
    /// Defaults to true, so a new version is flagged as current unless the user clears it.
    /// </summary>
    private bool markAsCurrent = true;

    public SubscriptionAgreementPublishViewModel()
    {
        // Validating at construction starts the form invalid, since both fields are empty, with
        // the label-required message already set.
        Revalidate();
    }

    public string ProductName { get; set; } = string.Empty;

    public string HeaderText => $"'{ProductName}' için yeni sözleşme versiyonu yayınla";

    public string VersionLabel
    {
        get => versionLabel;
        set
        {
            if (SetProperty(ref versionLabel, value))
            {
                Revalidate();
            }
        }
    }

    public string Text
    {
        get => text;
        set
        {
            if (SetProperty(ref text, value))
            {
                Revalidate();
            }
        }
    }

    public bool MarkAsCurrent
    {
        get => markAsCurrent;
        // Not revalidated, because the flag takes no part in validation.
        set => SetProperty(ref markAsCurrent, value);
    }

    public string ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
            {
                // HasValidationMessage is computed from this property, so its change must be
                // raised here for bindings to refresh.
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // The label is checked before the text, so when both are blank only the label message
        // shows; filling the label then switches the message to the text one.
        if (string.IsNullOrWhiteSpace(VersionLabel))
        {
            ValidationMessage = "Versiyon etiketi zorunludur.";
            IsValid = false;
            return;
        }

        if (string.IsNullOrWhiteSpace(Text))
        {
            ValidationMessage = "Sözleşme metni zorunludur.";
            IsValid = false;
            return;
        }

        // Null clears the message, which makes HasValidationMessage false.
        ValidationMessage = null;
        IsValid = true;
    }
}
