/*
 * Holds and validates the add/edit country form. Each setter normalizes its input and, only when
 * the stored value changed, calls Revalidate. Revalidate stops at the first failing rule and
 * writes both ValidationMessage and IsValid through SetValidation. LoadFrom fills the form for
 * editing, and Validate rechecks on demand. ToRequest builds a trimmed request from the current
 * values and does no checking of its own.
 */
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// Ülke ekleme/düzenleme penceresinin ViewModel'i. `Iso2Code` zorunlu (tam
/// 2 harf — girilen değer büyük harfe çevrilir), `Iso3Code` opsiyonel
/// (girilecekse tam 3 harf); Ad zorunlu.
/// </summary>
public sealed class CountryEditViewModel : ViewModelBase
{
    private string iso2Code = string.Empty;
    private string? iso3Code;
    private string name = string.Empty;
    private string? validationMessage;
    private bool isValid;

    public string DialogTitle { get; set; } = "Yeni Ülke";

    public CountryEditViewModel()
    {
        // Runs the rules once at construction, so an empty form starts invalid and shows the Iso2
        // message.
        Revalidate();
    }

    public string Iso2Code
    {
        get => iso2Code;
        set
        {
            // Girilen değer otomatik büyük harfe çevrilir.
            var upper = (value ?? string.Empty).ToUpperInvariant();
            // A null input becomes empty before comparing. Typing "tr" over a stored "TR" stores
            // the same value, so SetProperty reports no change and no revalidation runs.
            if (SetProperty(ref iso2Code, upper)) { Revalidate(); }
        }
    }

    public string? Iso3Code
    {
        get => iso3Code;
        set
        {
            // Opsiyonel alan; girildiğinde büyük harf normalizasyonu Iso2 ile aynı.
            var upper = string.IsNullOrEmpty(value) ? value : value!.ToUpperInvariant();
            if (SetProperty(ref iso3Code, upper)) { Revalidate(); }
        }
    }

    public string Name
    {
        get => name;
        set { if (SetProperty(ref name, value)) { Revalidate(); } }
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set { if (SetProperty(ref validationMessage, value)) { OnPropertyChanged(nameof(HasValidationMessage)); } }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    /// <summary>
    /// Düzenleme modu: mevcut ülkenin değerlerini forma yükler (yeni ülke için
    /// çağrılmaz, zorunlu alanlar boş başlar).
    /// </summary>
    public void LoadFrom(CountryRow country)
    {
        Iso2Code = country.Iso2Code;
        Iso3Code = country.Iso3Code;
        Name = country.Name;
        // Rechecks explicitly because the setters only revalidate on change. Loading values equal
        // to the current ones would otherwise leave the validation state untouched.
        Revalidate();
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // The length is counted after Trim, so " TR " counts as 2 and passes. A value made only of
        // whitespace fails on the IsNullOrWhiteSpace test.
        if (string.IsNullOrWhiteSpace(Iso2Code) || Iso2Code.Trim().Length != 2)
        {
            SetValidation("Kod (Iso2) tam olarak 2 harf olmalıdır.");
            return;
        }

        // A null, empty or whitespace Iso3 counts as not entered and skips this rule.
        if (!string.IsNullOrWhiteSpace(Iso3Code)
            && Iso3Code.Trim().Length != 3)
        {
            SetValidation("Iso3 kodu girilecekse tam olarak 3 harf olmalıdır.");
            return;
        }

        if (string.IsNullOrWhiteSpace(Name))
        {
            SetValidation("Ad zorunludur.");
            return;
        }

        SetValidation(null);
    }

    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        // IsValid is derived from the message, so a null message is the only valid state.
        IsValid = message is null;
    }

    /// <summary>
    /// A blank Iso3 is sent as null, not as an empty string.
    /// </summary>
    public CountryEditRequest ToRequest() => new()
    {
        Iso2Code = Iso2Code.Trim(),
        Iso3Code = string.IsNullOrWhiteSpace(Iso3Code) ? null : Iso3Code.Trim(),
        Name = Name.Trim(),
    };
}
