/*
 * Holds the first administrator's email, display name and password, and recomputes one validation
 * message plus an IsValid flag whenever any of them changes. Checks run in a fixed order and stop
 * at the first failure, so only one message shows at a time. A clear result sets the message to
 * null and IsValid to true.
 */
using Calritix.Platform.Common.Mvvm;
using Calritix.Platform.Validation;

namespace Calritix.Backup.Platform.Ui.Authentication;

public sealed class BootstrapAdminViewModel : ViewModelBase
{
    private string password = null!;
    private string validationMessage = null!;
    private bool isValid;
    private string emailAddress = string.Empty;
    private string displayName = string.Empty;

    public BootstrapAdminViewModel()
    {
        // Validating at construction leaves the model invalid, with the email-required message
        // showing before anything is typed; the blank check also covers the password field while
        // it is still null.
        Revalidate();
    }

    public string EmailAddress
    {
        get => emailAddress;
        set { if (SetProperty(ref emailAddress, value)) Revalidate(); }
    }

    public string Password
    {
        get => password;
        set { if (SetProperty(ref password, value)) Revalidate(); }
    }

    public string DisplayName
    {
        get => displayName;
        set { if (SetProperty(ref displayName, value)) Revalidate(); }
    }

    public string ValidationMessage
    {
        get => validationMessage;
        private set
        {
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

    public bool Validate()
    {
        Revalidate();

        return IsValid;
    }

    private void Revalidate()
    {
        // Example: a valid email with a blank name and a blank password yields only the name
        // message, because the name check comes before the password check.
        if (string.IsNullOrWhiteSpace(EmailAddress))
        {
            SetValidation("E-posta zorunludur.");
            return;
        }

        if (!EmailValidator.IsValid(EmailAddress))
        {
            SetValidation("Geçerli bir e-posta adresi girin.");
            return;
        }

        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            SetValidation("Ad Soyad zorunludur.");
            return;
        }

        if (string.IsNullOrWhiteSpace(Password))
        {
            SetValidation("Parola zorunludur.");
            return;
        }

        SetValidation(null);
    }

    private void SetValidation(string message)
    {
        ValidationMessage = message;
        IsValid = message == null;
    }
}
