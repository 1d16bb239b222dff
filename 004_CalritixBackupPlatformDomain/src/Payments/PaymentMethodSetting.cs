/*
 * Stores settings for payment methods other than online payment: whether self-service use is
 * allowed, optional instruction text and an optional IBAN. Create and Update apply the same
 * cleanup. Blank text becomes null, instructions are trimmed, and any non-blank IBAN goes through
 * ValidateIbanNumber. The method itself is fixed at creation.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Platform.Validation;

namespace Calritix.Backup.Platform.Domain.Payments;

public sealed class PaymentMethodSetting : Entity<PaymentMethodSettingId>
{
    private PaymentMethodSetting() { }

    private PaymentMethodSetting(
        PaymentMethodSettingId id,
        PaymentMethod method,
        bool isEnabledForSelfService,
        string? instructionsText,
        string? ibanNumber)
        : base(id)
    {
        Method = method;
        IsEnabledForSelfService = isEnabledForSelfService;
        InstructionsText = instructionsText;
        IbanNumber = ibanNumber;
    }

    public PaymentMethod Method { get; }

    public bool IsEnabledForSelfService { get; private set; }

    public string? InstructionsText { get; private set; }

    public string? IbanNumber { get; private set; }

    public static PaymentMethodSetting Create(PaymentMethod method, bool isEnabledForSelfService, string? instructionsText, string? ibanNumber = null)
    {
        // Online payment is rejected because, as the exception message states, its configuration
        // is managed by PaymentGatewayProviderSetting.
        if (method == PaymentMethod.OnlinePayment)
        {
            throw new DomainException("Online Ödeme yöntemi PaymentGatewayProviderSetting tarafından yönetilir, PaymentMethodSetting'e eklenemez.");
        }

        return new PaymentMethodSetting(
            PaymentMethodSettingId.New(),
            method,
            isEnabledForSelfService,
            string.IsNullOrWhiteSpace(instructionsText) ? null : instructionsText.Trim(),
            string.IsNullOrWhiteSpace(ibanNumber) ? null : ValidateIbanNumber(ibanNumber));
    }

    public void Update(bool isEnabledForSelfService, string? instructionsText, string? ibanNumber)
    {
        // The IBAN is validated first, so an invalid value throws before any property changes.
        // Blank input clears the stored IBAN.
        IbanNumber = string.IsNullOrWhiteSpace(ibanNumber) ? null : ValidateIbanNumber(ibanNumber);
        IsEnabledForSelfService = isEnabledForSelfService;
        InstructionsText = string.IsNullOrWhiteSpace(instructionsText) ? null : instructionsText.Trim();
    }

    /// <summary>
    /// Returns the output of IbanValidator.Normalize rather than the raw input, and throws
    /// DomainException unless IbanValidator.IsValidTurkish accepts it.
    /// </summary>
    private static string ValidateIbanNumber(string ibanNumber)
    {
        var normalized = IbanValidator.Normalize(ibanNumber);
        if (!IbanValidator.IsValidTurkish(normalized))
        {
            throw new DomainException("IBAN numarası geçerli bir Türkiye IBAN'ı değil.");
        }

        return normalized;
    }
}
