/*
 * Holds the create/edit currency form, with code, name, symbol and rate source. Each field setter
 * re-runs one ordered validation pass, which keeps ValidationMessage and IsValid current for the
 * bindings. The dialog calls Validate once more before it closes, and the caller turns the result
 * into a request with ToRequest. Editing starts with LoadFrom.
 */
using System.Text.RegularExpressions;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Currencies;

/// <summary>
/// ViewModel for the Create-Currency/Edit-Currency modal dialogs.
/// <para>
/// When <see cref="IsCodeEditable"/> is true, the dialog enforces the
/// uppercase 3-letter <see cref="Code"/> rule.
/// </para>
/// <para>
/// <see cref="RateSource"/> is the wire-format value sent to the API
/// ("Manual"/"Automatic").
/// </para>
/// </summary>
public sealed class CurrencyEditViewModel : ViewModelBase
{
    /// <summary>
    /// Matches exactly three ASCII capitals. Input is uppercased first, so "usd" passes as "USD".
    /// "US1", "US" and a letter such as "Ç" outside A-Z still fail.
    /// </summary>
    private static readonly Regex CodePattern = new("^[A-Z]{3}$", RegexOptions.Compiled);

    private bool isAutomaticRateSource;
    private string? validationMessage;
    private bool isValid;

    public string DialogTitle { get; set; } = "Yeni Döviz";

    public bool IsCodeEditable { get; set; } = true;

    /// <summary>
    /// A new form has an empty code, so it starts invalid with the "Kod zorunludur." message.
    /// </summary>
    public CurrencyEditViewModel()
    {
        Revalidate();
    }

    private string code = string.Empty;

    public string Code
    {
        get => code;
        set
        {
            // Null becomes empty and input is uppercased before it is stored, so the stored Code
            // never holds lowercase letters.
            var upper = (value ?? string.Empty).ToUpperInvariant();
            if (SetProperty(ref code, upper))
            {
                Revalidate();
            }
        }
    }

    private string name = string.Empty;

    public string Name
    {
        get => name;
        set
        {
            if (SetProperty(ref name, value))
            {
                Revalidate();
            }
        }
    }

    private string symbol = string.Empty;

    public string Symbol
    {
        get => symbol;
        set
        {
            if (SetProperty(ref symbol, value))
            {
                Revalidate();
            }
        }
    }

    /// <summary>
    /// True when the currency uses the user-entered manual rate model; false for the automatic rate model.
    /// </summary>
    public bool IsManualRateSource
    {
        get => !isAutomaticRateSource;
        set
        {
            // This writes the shared field as the inverse of value and raises the change under
            // IsAutomaticRateSource. It then raises IsManualRateSource as well, so both
            // radio-style bindings update from either side.
            if (SetProperty(ref isAutomaticRateSource, !value, nameof(IsAutomaticRateSource)))
            {
                OnPropertyChanged(nameof(IsManualRateSource));
            }
        }
    }

    /// <summary>
    /// True when the currency uses the automatic rate model.
    /// </summary>
    public bool IsAutomaticRateSource
    {
        get => isAutomaticRateSource;
        set
        {
            if (SetProperty(ref isAutomaticRateSource, value))
            {
                OnPropertyChanged(nameof(IsManualRateSource));
            }
        }
    }

    /// <summary>
    /// The wire value derives only from isAutomaticRateSource, so it changes whenever either
    /// boolean is set.
    /// </summary>
    public string RateSource => IsAutomaticRateSource ? "Automatic" : "Manual";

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

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public void LoadFrom(CurrencyRow currency)
    {
        Code = currency.Code;
        Name = currency.Name;
        Symbol = currency.Symbol;
        // Matching ignores case, so "automatic" also selects automatic. Any other value, including
        // empty, falls back to manual.
        IsAutomaticRateSource = string.Equals(currency.RateSource, "Automatic", StringComparison.OrdinalIgnoreCase);
        // This runs explicitly because the setters only revalidate when SetProperty returns true.
        // Loaded values that equal the current ones would otherwise leave the previous result in
        // place.
        Revalidate();
    }

    /// <summary>
    /// Re-running the checks here picks up changes that no setter announces. One example is
    /// IsCodeEditable, a plain property read only inside Revalidate.
    /// </summary>
    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // When the code is fixed, as for an existing currency, the code checks are skipped
        // entirely. Only name and symbol are then required.
        if (IsCodeEditable)
        {
            if (string.IsNullOrWhiteSpace(Code))
            {
                SetValidation("Kod zorunludur.");
                return;
            }
            if (!CodePattern.IsMatch(Code))
            {
                SetValidation("Kod tam olarak 3 harf olmalıdır (örn. USD).");
                return;
            }
        }

        if (string.IsNullOrWhiteSpace(Name))
        {
            SetValidation("Ad zorunludur.");
            return;
        }
        if (string.IsNullOrWhiteSpace(Symbol))
        {
            SetValidation("Sembol zorunludur.");
            return;
        }

        // Checks stop at the first failure, in the order code, name, symbol. An empty form
        // therefore reports only the code message.
        SetValidation(null);
    }

    /// <summary>
    /// This is the single place that sets both values, which keeps IsValid true exactly when the
    /// message is null.
    /// </summary>
    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        IsValid = message is null;
    }

    /// <summary>
    /// This copies the current values without validating. The dialog's Validate gate is what keeps
    /// invalid data out.
    /// </summary>
    public CurrencyEditRequest ToRequest() =>
        new()
        {
            Code = Code,
            Name = Name,
            Symbol = Symbol,
            RateSource = RateSource,
        };
}
