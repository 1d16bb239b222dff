/*
 * Collects a required rejection reason below a header that shows the amount. Validate sets a
 * message when the reason is blank or whitespace and returns whether the dialog may close.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class PaymentRejectViewModel : ViewModelBase
{
    public decimal Amount { get; set; }

    public string Currency { get; set; } = string.Empty;

    public string HeaderText => $"{Amount:N2} {Currency} tutarındaki ödemeyi reddetmek üzeresiniz";

    private string? reason;
    public string? Reason
    {
        get => reason;
        // Any edit clears the error, so it goes away while the user types; the reason is checked
        // again only when Validate runs.
        set { if (SetProperty(ref reason, value)) ValidationMessage = null; }
    }

    private string? validationMessage;
    public string? ValidationMessage
    {
        get => validationMessage;
        private set { if (SetProperty(ref validationMessage, value)) OnPropertyChanged(nameof(HasValidationMessage)); }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool Validate()
    {
        if (string.IsNullOrWhiteSpace(Reason))
        {
            ValidationMessage = "Ret gerekçesi zorunludur - bu metin kiracıya e-postayla gönderilecek.";
            return false;
        }
        ValidationMessage = null;
        return true;
    }
}
