using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Regions;

/// <summary>
/// Bölge ekleme/düzenleme penceresinin ViewModel'i. Ad ve ülke zorunlu, kod opsiyonel.
/// </summary>
public sealed class RegionEditViewModel : ViewModelBase
{
    private string dialogTitle = "Yeni Bölge";
    private string name = string.Empty;
    private string? code;
    private IReadOnlyList<CountryOption> countryOptions = Array.Empty<CountryOption>();
    private CountryOption? selectedCountry;
    private string? validationMessage;
    private bool isValid;

    /// <summary>
    /// The form has no province picker; an edited region keeps the province it had, as long as its
    /// country is not changed.
    /// </summary>
    private Guid? loadedCountryId;
    private Guid? loadedProvinceId;

    public RegionEditViewModel()
    {
        // An empty form starts invalid, with the name-required message showing.
        Revalidate();
    }

    /// <summary>
    /// Set by the caller after the dialog is built, so it raises a change notice.
    /// </summary>
    public string DialogTitle
    {
        get => dialogTitle;
        set => SetProperty(ref dialogTitle, value);
    }

    public string Name
    {
        get => name;
        set { if (SetProperty(ref name, value)) { Revalidate(); } }
    }

    public string? Code
    {
        get => code;
        set => SetProperty(ref code, value);
    }

    public IReadOnlyList<CountryOption> CountryOptions
    {
        get => countryOptions;
        set => SetProperty(ref countryOptions, value);
    }

    public CountryOption? SelectedCountry
    {
        get => selectedCountry;
        set { if (SetProperty(ref selectedCountry, value)) { Revalidate(); } }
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
    /// Düzenleme modu: mevcut bölgenin değerlerini forma yükler. CountryOptions must be filled
    /// first, or the country lookup finds nothing.
    /// </summary>
    public void LoadFrom(RegionRow region)
    {
        Name = region.Name;
        Code = region.Code;
        loadedCountryId = Guid.Parse(region.CountryId);
        loadedProvinceId = region.ProvinceId is null ? null : Guid.Parse(region.ProvinceId);
        SelectedCountry = CountryOptions.FirstOrDefault(o => o.CountryId == loadedCountryId);
        Revalidate();
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            SetValidation("Ad zorunludur.");
            return;
        }

        if (SelectedCountry is null)
        {
            SetValidation("Ülke seçilmelidir.");
            return;
        }

        SetValidation(null);
    }

    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        IsValid = message is null;
    }

    /// <summary>
    /// Call only after Validate returned true; SelectedCountry is non-null then. A blank code is
    /// sent as null.
    /// </summary>
    public RegionEditRequest ToRequest() => new()
    {
        Name = Name.Trim(),
        Code = string.IsNullOrWhiteSpace(Code) ? null : Code.Trim(),
        CountryId = SelectedCountry!.CountryId,
        ProvinceId = SelectedCountry.CountryId == loadedCountryId ? loadedProvinceId : null,
    };
}
