/*
 * Edits the self-service settings of one payment method. The method code is stored only by
 * LoadFrom, and it drives IsBankTransfer. That flag decides whether the IBAN is checked and
 * whether ToRequest sends the IBAN at all. Only a change to IbanNumber, LoadFrom or Validate
 * reruns Revalidate; editing the instructions or the self-service flag never changes validity.
 */
using System;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;
using Calritix.Platform.Validation;

namespace Calritix.Backup.Platform.Ui.PaymentGateway;

public sealed class PaymentMethodEditViewModel : ViewModelBase
{
    private string method = string.Empty;
    private bool isEnabledForSelfService;
    private string? instructionsText;
    private string? ibanNumber;
    private string? validationMessage;
    /// <summary>
    /// Starts as true to match the constructor's Revalidate. With no method loaded, IsBankTransfer
    /// is false and no rule can fail.
    /// </summary>
    private bool isValid = true;

    public PaymentMethodEditViewModel()
    {
        Revalidate();
    }

    public string DialogTitle { get; set; } = "Ödeme Yöntemini Düzenle";

    public string MethodDisplayName { get; set; } = string.Empty;

    public bool IsEnabledForSelfService
    {
        get => isEnabledForSelfService;
        set => SetProperty(ref isEnabledForSelfService, value);
    }

    public string? InstructionsText
    {
        get => instructionsText;
        set => SetProperty(ref instructionsText, value);
    }

    public string? IbanNumber
    {
        get => ibanNumber;
        set { if (SetProperty(ref ibanNumber, value)) Revalidate(); }
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set { if (SetProperty(ref validationMessage, value)) OnPropertyChanged(nameof(HasValidationMessage)); }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public bool IsBankTransfer => string.Equals(method, "BankTransfer", StringComparison.OrdinalIgnoreCase);

    public void LoadFrom(PaymentMethodSettingRow row)
    {
        // The field is written directly, so the computed IsBankTransfer has to be announced by
        // hand afterwards. Setting it before IbanNumber means the IBAN setter's revalidation
        // already knows the method.
        method = row.Method;
        MethodDisplayName = row.MethodDisplayName;
        IsEnabledForSelfService = row.IsEnabledForSelfService;
        InstructionsText = row.InstructionsText;
        IbanNumber = row.IbanNumber;
        OnPropertyChanged(nameof(IsBankTransfer));
        // Covers the case where IbanNumber kept its old value, because the setter then returns
        // without revalidating.
        Revalidate();
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // An empty or whitespace IBAN passes, so the IBAN is optional. Any method other than
        // BankTransfer skips the check entirely.
        if (IsBankTransfer && !string.IsNullOrWhiteSpace(IbanNumber) && !IbanValidator.IsValidTurkish(IbanNumber))
        {
            SetValidation("IBAN numarası geçerli bir Türkiye IBAN'ı değil.");
            return;
        }

        SetValidation(null);
    }

    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        IsValid = message == null;
    }

    /// <summary>
    /// For methods other than bank transfer, the IBAN is sent as null, even if the loaded row
    /// carried one.
    /// </summary>
    public PaymentMethodEditRequest ToRequest() => new()
    {
        IsEnabledForSelfService = IsEnabledForSelfService,
        InstructionsText = InstructionsText,
        IbanNumber = IsBankTransfer ? IbanNumber : null
    };
}
