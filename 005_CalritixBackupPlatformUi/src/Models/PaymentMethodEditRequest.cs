/*
 * A mutable draft of the self-service switch, instruction text and IBAN for one payment method.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>Platform yöneticisinin ödeme yöntemi editi.</summary>
public sealed class PaymentMethodEditRequest
{
    public bool IsEnabledForSelfService { get; set; }

    public string? InstructionsText { get; set; }

    public string? IbanNumber { get; set; }
}
