/*
 * Validates a single editable rate amount. CurrencyCode, SourceDisplay and AsOfDisplay are
 * display-only and never checked. RateValue is the only input that triggers Revalidate, and
 * Revalidate always sets both ValidationMessage and IsValid together.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Currencies;

/// <summary>
/// ViewModel for editing the rate amount of an exchange-rate row; kept separate from
/// <see cref="CurrencyEditViewModel"/>.
/// </summary>
public sealed class CurrencyExchangeRateAmountEditViewModel : ViewModelBase
{
    private string currencyCode = string.Empty;
    private string sourceDisplay = string.Empty;
    private string asOfDisplay = string.Empty;

    /// <summary>
    /// RateValue starts as null, so the editor opens invalid until a number is entered.
    /// </summary>
    public CurrencyExchangeRateAmountEditViewModel()
    {
        Revalidate();
    }

    public string CurrencyCode
    {
        get => currencyCode;
        set => SetProperty(ref currencyCode, value);
    }

    public string SourceDisplay
    {
        get => sourceDisplay;
        set => SetProperty(ref sourceDisplay, value);
    }

    public string AsOfDisplay
    {
        get => asOfDisplay;
        set => SetProperty(ref asOfDisplay, value);
    }

    private double? rateValue;

    /// <summary>
    /// Null stands for an empty or unparsed entry and is treated like a non-positive rate.
    /// </summary>
    public double? RateValue
    {
        get => rateValue;
        set
        {
            if (SetProperty(ref rateValue, value))
            {
                Revalidate();
            }
        }
    }

    private string? validationMessage;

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

    /// <summary>
    /// A whitespace-only message counts as no message.
    /// </summary>
    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    private bool isValid;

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
        // For example, null, 0 and -1.5 are rejected, while 0.0001 is accepted. There is no upper
        // bound.
        if (RateValue is null || RateValue <= 0.0)
        {
            ValidationMessage = "Kur geçerli bir pozitif sayı olmalıdır.";
            IsValid = false;
            return;
        }

        ValidationMessage = null;
        IsValid = true;
    }
}
