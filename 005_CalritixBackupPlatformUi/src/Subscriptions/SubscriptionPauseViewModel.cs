/*
 * Collects the reason for pausing a subscription. Validate requires a non-blank reason, and the
 * error it sets says the text will be emailed to the tenant.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class SubscriptionPauseViewModel : ViewModelBase
{
    private string? reason;
    private string? validationMessage;

    public string SubscriptionLabel { get; set; } = string.Empty;

    public string HeaderText => $"'{SubscriptionLabel}' aboneliğini duraklatmak üzeresiniz";

    public string? Reason
    {
        get => reason;
        set
        {
            if (SetProperty(ref reason, value))
            {
                // Any edit to the reason clears a shown error at once; the check runs again only
                // when Validate is called.
                ValidationMessage = null;
            }
        }
    }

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

    public bool Validate()
    {
        // Whitespace-only text counts as empty.
        if (string.IsNullOrWhiteSpace(Reason))
        {
            ValidationMessage = "Durdurma gerekçesi zorunludur - bu metin kiracıya e-postayla gönderilecek.";
            return false;
        }

        ValidationMessage = null;
        return true;
    }
}
