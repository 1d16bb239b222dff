/*
 * View model for a tenant add/edit dialog that holds the form fields, checks them and turns them
 * into a TenantEditRequest. Changes to the title, email, phone, entity type or tax id rerun one
 * ordered set of checks, which sets a single ValidationMessage and the IsValid flag. Choosing a
 * country starts an async province load, and choosing a province starts a district load; the
 * contact and billing addresses each have their own chain. LoadFrom fills the form from a
 * TenantRow, and the caller must fill CountryOptions and RegionOptions before calling it, because
 * LoadFrom looks values up in those lists. AddRegionCommand opens a region dialog, creates the
 * region through the directory service, then appends and selects it.
 */
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Regions;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;
using Calritix.Platform.Common.Phone;
using Calritix.Platform.Validation;

namespace Calritix.Backup.Platform.Ui.Tenants;

public sealed class TenantEditViewModel : ViewModelBase
{
    /// <summary>
    /// The country directory service feeds all four province and district loads; the region
    /// directory service is used only when a region is created from this dialog.
    /// </summary>
    private readonly IRegionDirectoryService regionDirectoryService;
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly Func<RegionEditDialog> regionEditDialogFactory;
    private readonly WindowThemeManager themeManager;
    /// <summary>
    /// Read only to supply the acting user id when a region is created.
    /// </summary>
    private readonly IPlatformSessionStore sessionStore;

    private string title = string.Empty;
    private string contactEmail = string.Empty;
    private string? legalName;
    private bool isIndividualEntityType;
    private string? taxOrNationalId;
    private string? taxOffice;
    private string? contactPersonName;
    private string? contactPhone;
    /// <summary>
    /// Never null after construction, because the constructor sets it to the first contact method
    /// option.
    /// </summary>
    private TenantContactMethodOption selectedContactMethod;
    private CountryOption? selectedCountry;
    private ProvinceOption? selectedProvince;
    private DistrictOption? selectedDistrict;
    private string? postalCode;
    private string? addressLine;
    /// <summary>
    /// Only stored and passed through in ToRequest; setting it clears none of the billing fields
    /// below.
    /// </summary>
    private bool billingSameAsContactAddress;
    private CountryOption? selectedBillingCountry;
    private ProvinceOption? selectedBillingProvince;
    private DistrictOption? selectedBillingDistrict;
    private string? billingPostalCode;
    private string? billingAddressLine;
    private RegionOption? selectedRegion;
    /// <summary>
    /// Starts true, and only LoadFrom sets it to false.
    /// </summary>
    private bool isAddMode = true;
    /// <summary>
    /// Shared by validation and by load or create failures, so a service error shows here until the
    /// next Revalidate replaces it.
    /// </summary>
    private string? validationMessage;
    /// <summary>
    /// Written only through SetValidation, so it stays true exactly when the validation message is
    /// null.
    /// </summary>
    private bool isValid;

    /// <summary>
    /// CountryOptions and RegionOptions are set by the caller; the province and district lists are
    /// replaced only by the load methods.
    /// </summary>
    private IReadOnlyList<CountryOption> countryOptions = Array.Empty<CountryOption>();
    private IReadOnlyList<ProvinceOption> provinceOptions = Array.Empty<ProvinceOption>();
    private IReadOnlyList<DistrictOption> districtOptions = Array.Empty<DistrictOption>();
    private IReadOnlyList<ProvinceOption> billingProvinceOptions = Array.Empty<ProvinceOption>();
    private IReadOnlyList<DistrictOption> billingDistrictOptions = Array.Empty<DistrictOption>();
    private IReadOnlyList<RegionOption> regionOptions = Array.Empty<RegionOption>();

    // When reloading an existing tenant, the province/district reload that's triggered by assigning the country would
    // otherwise clear the province/district right after LoadFrom sets them. The intended ids are remembered here and
    // consumed when the loads finish.
    private string? pendingProvinceIdToSelect;
    /// <summary>
    /// Each pending id is used for one lookup and then cleared, even when nothing matches; if the
    /// load fails or returns early, the id stays and applies to a later load.
    /// </summary>
    private string? pendingDistrictIdToSelect;
    /// <summary>
    /// The billing pair works the same way for the billing country chain.
    /// </summary>
    private string? pendingBillingProvinceIdToSelect;
    private string? pendingBillingDistrictIdToSelect;

    /// <summary>
    /// The services and the dialog factory are injected and kept for the view model's lifetime.
    /// </summary>
    public TenantEditViewModel(
        IRegionDirectoryService regionDirectoryService,
        ICountryDirectoryService countryDirectoryService,
        Func<RegionEditDialog> regionEditDialogFactory,
        WindowThemeManager themeManager,
        IPlatformSessionStore sessionStore)
    {
        this.regionDirectoryService = regionDirectoryService;
        this.countryDirectoryService = countryDirectoryService;
        this.regionEditDialogFactory = regionEditDialogFactory;
        this.themeManager = themeManager;
        this.sessionStore = sessionStore;
        AddRegionCommand = new AsyncRelayCommand(AddRegionAsync);
        // The option array's initializer runs before the constructor body, so index 0 already
        // exists here.
        selectedContactMethod = ContactMethodOptions[0];
        // Runs once so the form starts in a checked state; with an empty title this sets "Başlık
        // boş olamaz." and IsValid is false.
        Revalidate();
    }

    /// <summary>Opens the region subdialog and selects the created region in this tenant's <see cref="RegionOptions"/>.</summary>
    public AsyncRelayCommand AddRegionCommand { get; }

    private string dialogTitle = "Yeni Kiracı";

    /// <summary>
    /// Set by the caller after the dialog is built, so it raises a change notice.
    /// </summary>
    public string DialogTitle
    {
        get => dialogTitle;
        set => SetProperty(ref dialogTitle, value);
    }

    /// <summary>
    /// The order matters because index 0 (Email) is the default and the fallback in LoadFrom; Value
    /// is matched with exact string equality against the stored method.
    /// </summary>
    public IReadOnlyList<TenantContactMethodOption> ContactMethodOptions { get; } = new[]
    {
        new TenantContactMethodOption("Email", "E-posta"),
        new TenantContactMethodOption("Sms", "SMS"),
        new TenantContactMethodOption("WhatsApp", "WhatsApp")
    };

    public string Title
    {
        get => title;
        set
        {
            if (SetProperty(ref title, value))
            {
                Revalidate();
            }
        }
    }

    public string? LegalName
    {
        get => legalName;
        set => SetProperty(ref legalName, value);
    }

    /// <summary>
    /// Stores the inverse in the same backing field as IsIndividualEntityType. For example, setting
    /// true while individual is true stores false, raises IsIndividualEntityType through
    /// SetProperty, then raises this property by hand and revalidates, because the tax id rule
    /// depends on entity type.
    /// </summary>
    public bool IsCorporateEntityType
    {
        get => !isIndividualEntityType;
        set
        {
            if (SetProperty(ref isIndividualEntityType, !value, nameof(IsIndividualEntityType)))
            {
                OnPropertyChanged(nameof(IsCorporateEntityType));
                Revalidate();
            }
        }
    }

    /// <summary>
    /// Raises the corporate notice as well, so bindings to both radio-style properties stay in
    /// step.
    /// </summary>
    public bool IsIndividualEntityType
    {
        get => isIndividualEntityType;
        set
        {
            if (SetProperty(ref isIndividualEntityType, value))
            {
                OnPropertyChanged(nameof(IsCorporateEntityType));
                Revalidate();
            }
        }
    }

    public string? TaxOrNationalId
    {
        get => taxOrNationalId;
        set
        {
            if (SetProperty(ref taxOrNationalId, value))
            {
                Revalidate();
            }
        }
    }

    public string? TaxOffice
    {
        get => taxOffice;
        set => SetProperty(ref taxOffice, value);
    }

    public string ContactEmail
    {
        get => contactEmail;
        set
        {
            if (SetProperty(ref contactEmail, value))
            {
                Revalidate();
            }
        }
    }

    public string? ContactPersonName
    {
        get => contactPersonName;
        set => SetProperty(ref contactPersonName, value);
    }

    public string? ContactPhone
    {
        get => contactPhone;
        set
        {
            if (SetProperty(ref contactPhone, value))
            {
                Revalidate();
            }
        }
    }

    public bool IsAddMode
    {
        get => isAddMode;
        private set => SetProperty(ref isAddMode, value);
    }

    public TenantContactMethodOption SelectedContactMethod
    {
        get => selectedContactMethod;
        set => SetProperty(ref selectedContactMethod, value);
    }

    public IReadOnlyList<CountryOption> CountryOptions
    {
        get => countryOptions;
        set => SetProperty(ref countryOptions, value);
    }

    /// <summary>
    /// The province load is started and not awaited, so the setter returns before the new provinces
    /// arrive.
    /// </summary>
    public CountryOption? SelectedCountry
    {
        get => selectedCountry;
        set
        {
            if (SetProperty(ref selectedCountry, value))
            {
                // The load first clears SelectedProvince, which in turn starts a district load
                // that empties the district list.
                _ = LoadProvincesAsync(value);
            }
        }
    }

    public IReadOnlyList<ProvinceOption> ProvinceOptions
    {
        get => provinceOptions;
        private set => SetProperty(ref provinceOptions, value);
    }

    /// <summary>
    /// A new province starts a district load that first clears SelectedDistrict.
    /// </summary>
    public ProvinceOption? SelectedProvince
    {
        get => selectedProvince;
        set
        {
            if (SetProperty(ref selectedProvince, value))
            {
                _ = LoadDistrictsAsync(value);
            }
        }
    }

    public IReadOnlyList<DistrictOption> DistrictOptions
    {
        get => districtOptions;
        private set => SetProperty(ref districtOptions, value);
    }

    public DistrictOption? SelectedDistrict
    {
        get => selectedDistrict;
        set => SetProperty(ref selectedDistrict, value);
    }

    public string? PostalCode
    {
        get => postalCode;
        set => SetProperty(ref postalCode, value);
    }

    public string? AddressLine
    {
        get => addressLine;
        set => SetProperty(ref addressLine, value);
    }

    /// <summary>
    /// Only a flag for the request; billing fields keep their values whether it is on or off.
    /// </summary>
    public bool BillingSameAsContactAddress
    {
        get => billingSameAsContactAddress;
        set => SetProperty(ref billingSameAsContactAddress, value);
    }

    /// <summary>
    /// Mirrors SelectedCountry, but drives the separate billing province and district lists.
    /// </summary>
    public CountryOption? SelectedBillingCountry
    {
        get => selectedBillingCountry;
        set
        {
            if (SetProperty(ref selectedBillingCountry, value))
            {
                _ = LoadBillingProvincesAsync(value);
            }
        }
    }

    public IReadOnlyList<ProvinceOption> BillingProvinceOptions
    {
        get => billingProvinceOptions;
        private set => SetProperty(ref billingProvinceOptions, value);
    }

    public ProvinceOption? SelectedBillingProvince
    {
        get => selectedBillingProvince;
        set
        {
            if (SetProperty(ref selectedBillingProvince, value))
            {
                _ = LoadBillingDistrictsAsync(value);
            }
        }
    }

    public IReadOnlyList<DistrictOption> BillingDistrictOptions
    {
        get => billingDistrictOptions;
        private set => SetProperty(ref billingDistrictOptions, value);
    }

    public DistrictOption? SelectedBillingDistrict
    {
        get => selectedBillingDistrict;
        set => SetProperty(ref selectedBillingDistrict, value);
    }

    public string? BillingPostalCode
    {
        get => billingPostalCode;
        set => SetProperty(ref billingPostalCode, value);
    }

    public string? BillingAddressLine
    {
        get => billingAddressLine;
        set => SetProperty(ref billingAddressLine, value);
    }

    public IReadOnlyList<RegionOption> RegionOptions
    {
        get => regionOptions;
        set => SetProperty(ref regionOptions, value);
    }

    public RegionOption? SelectedRegion
    {
        get => selectedRegion;
        set => SetProperty(ref selectedRegion, value);
    }

    /// <summary>
    /// The setter is private; it also raises HasValidationMessage so views bound to it refresh
    /// together.
    /// </summary>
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

    /// <summary>
    /// Switches to edit mode and copies every field; each setter that changes a value may also
    /// revalidate or start loads.
    /// </summary>
    public void LoadFrom(TenantRow row)
    {
        IsAddMode = false;
        Title = row.Title;
        LegalName = row.LegalName;
        // Case-insensitive; any other value, including null, leaves the tenant as corporate.
        IsIndividualEntityType = string.Equals(row.EntityType, "Individual", StringComparison.OrdinalIgnoreCase);
        TaxOrNationalId = row.TaxOrNationalId;
        TaxOffice = row.TaxOffice;
        ContactEmail = row.ContactEmail;
        ContactPersonName = row.ContactPersonName;
        ContactPhone = row.ContactPhone;
        // A null or unknown stored method falls back to the first option.
        SelectedContactMethod = ContactMethodOptions.FirstOrDefault(o => o.Value == row.PreferredContactMethod) ?? ContactMethodOptions[0];
        // Matches against Guid.ToString(), which gives lowercase hyphenated text, so a stored id
        // in another text form finds nothing and the country stays null.
        SelectedCountry = row.CountryId is null ? null : CountryOptions.FirstOrDefault(o => o.CountryId.ToString() == row.CountryId);
        // If the country did not change, SetProperty starts no load, so these ids stay pending
        // until a later country change.
        pendingProvinceIdToSelect = row.ProvinceId;
        pendingDistrictIdToSelect = row.DistrictId;
        PostalCode = row.PostalCode;
        AddressLine = row.AddressLine;
        BillingSameAsContactAddress = row.BillingSameAsContactAddress;
        SelectedBillingCountry = row.BillingCountryId is null ? null : CountryOptions.FirstOrDefault(o => o.CountryId.ToString() == row.BillingCountryId);

        pendingBillingProvinceIdToSelect = row.BillingProvinceId;
        pendingBillingDistrictIdToSelect = row.BillingDistrictId;
        BillingPostalCode = row.BillingPostalCode;
        BillingAddressLine = row.BillingAddressLine;
        // Looked up in RegionOptions as it stands now; a region missing from that list leaves the
        // selection null.
        SelectedRegion = row.RegionId is null ? null : RegionOptions.FirstOrDefault(o => o.RegionId.ToString() == row.RegionId);
        // Runs a final pass so the message reflects the whole loaded row, whichever individual
        // setters actually changed values.
        Revalidate();
    }

    /// <summary>
    /// Fetches provinces for the contact country and applies any pending province id once the list
    /// has arrived.
    /// </summary>
    private async Task LoadProvincesAsync(CountryOption? country)
    {
        // Cleared before the fetch, so the old province and its districts are gone while the new
        // list loads.
        SelectedProvince = null;

        if (country is null)
        {
            ProvinceOptions = Array.Empty<ProvinceOption>();
            return;
        }

        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the property notices that
            // follow are raised there.
            var provinces = await countryDirectoryService.ListProvincesAsync(country.CountryId).ConfigureAwait(true);
            // Each id is parsed with Guid.Parse; only InvalidOperationException is turned into a
            // message below.
            ProvinceOptions = provinces.Select(p => new ProvinceOption(Guid.Parse(p.ProvinceId), p.Name)).ToList();

            if (pendingProvinceIdToSelect is not null)
            {
                // For example, if the list has 81 provinces and none matches the pending id,
                // SelectedProvince stays null and the pending id is still cleared.
                SelectedProvince = ProvinceOptions.FirstOrDefault(o => o.ProvinceId.ToString() == pendingProvinceIdToSelect);
                pendingProvinceIdToSelect = null;
            }
        }
        catch (InvalidOperationException ex)
        {
            // Only the message is set; IsValid keeps its last value until the next Revalidate.
            ValidationMessage = ex.Message;
        }
    }

    /// <summary>
    /// Same pattern as the province load, one level down, using the pending district id.
    /// </summary>
    private async Task LoadDistrictsAsync(ProvinceOption? province)
    {
        SelectedDistrict = null;

        if (province is null)
        {
            DistrictOptions = Array.Empty<DistrictOption>();
            return;
        }

        try
        {
            var districts = await countryDirectoryService.ListDistrictsAsync(province.ProvinceId).ConfigureAwait(true);
            DistrictOptions = districts.Select(d => new DistrictOption(Guid.Parse(d.DistrictId), d.Name)).ToList();

            if (pendingDistrictIdToSelect is not null)
            {
                SelectedDistrict = DistrictOptions.FirstOrDefault(o => o.DistrictId.ToString() == pendingDistrictIdToSelect);
                pendingDistrictIdToSelect = null;
            }
        }
        catch (InvalidOperationException ex)
        {
            ValidationMessage = ex.Message;
        }
    }

    /// <summary>
    /// Billing copy of LoadProvincesAsync; it writes only the billing lists and pending ids, so the
    /// two addresses never overwrite each other.
    /// </summary>
    private async Task LoadBillingProvincesAsync(CountryOption? country)
    {
        SelectedBillingProvince = null;

        if (country is null)
        {
            BillingProvinceOptions = Array.Empty<ProvinceOption>();
            return;
        }

        try
        {
            var provinces = await countryDirectoryService.ListProvincesAsync(country.CountryId).ConfigureAwait(true);
            BillingProvinceOptions = provinces.Select(p => new ProvinceOption(Guid.Parse(p.ProvinceId), p.Name)).ToList();

            if (pendingBillingProvinceIdToSelect is not null)
            {
                SelectedBillingProvince = BillingProvinceOptions.FirstOrDefault(o => o.ProvinceId.ToString() == pendingBillingProvinceIdToSelect);
                pendingBillingProvinceIdToSelect = null;
            }
        }
        catch (InvalidOperationException ex)
        {
            ValidationMessage = ex.Message;
        }
    }

    /// <summary>
    /// Billing copy of LoadDistrictsAsync.
    /// </summary>
    private async Task LoadBillingDistrictsAsync(ProvinceOption? province)
    {
        SelectedBillingDistrict = null;

        if (province is null)
        {
            BillingDistrictOptions = Array.Empty<DistrictOption>();
            return;
        }

        try
        {
            var districts = await countryDirectoryService.ListDistrictsAsync(province.ProvinceId).ConfigureAwait(true);
            BillingDistrictOptions = districts.Select(d => new DistrictOption(Guid.Parse(d.DistrictId), d.Name)).ToList();

            if (pendingBillingDistrictIdToSelect is not null)
            {
                SelectedBillingDistrict = BillingDistrictOptions.FirstOrDefault(o => o.DistrictId.ToString() == pendingBillingDistrictIdToSelect);
                pendingBillingDistrictIdToSelect = null;
            }
        }
        catch (InvalidOperationException ex)
        {
            ValidationMessage = ex.Message;
        }
    }

    /// <summary>
    /// Builds the dialog from the factory, applies the current theme and makes it owned by the
    /// active window, or by the main window when none is active.
    /// </summary>
    private async Task AddRegionAsync(CancellationToken cancellationToken)
    {
        var dialog = regionEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? System.Windows.Application.Current?.MainWindow;

        // The cast assumes the dialog's DataContext is a RegionEditViewModel; it receives the same
        // country list this form uses.
        var viewModel = (RegionEditViewModel)dialog.DataContext;
        viewModel.CountryOptions = CountryOptions;

        // ShowDialog blocks until the dialog closes; anything but an explicit true, such as cancel
        // or close, ends here with nothing created.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Uses the session user id, or Guid.Empty when no session is present.
            var created = await regionDirectoryService
                .CreateAsync(viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);

            var option = new RegionOption(Guid.Parse(created.RegionId), created.Name);
            // Builds a new list instead of changing the old one, so SetProperty sees a different
            // reference and raises the change notice.
            RegionOptions = RegionOptions.Concat([option]).ToList();
            SelectedRegion = option;
        }
        catch (InvalidOperationException ex)
        {
            // A create failure is reported in the validation message, and RegionOptions and
            // SelectedRegion stay as they were.
            ValidationMessage = ex.Message;
        }
    }

    /// <summary>
    /// Trims text fields and turns blank optional ones into null; for example "  Acme  " becomes
    /// "Acme" and a LegalName of "   " becomes null. Title and ContactEmail are trimmed but never
    /// nulled, and IsValid is not checked here.
    /// </summary>
    public TenantEditRequest ToRequest()
    {
        return new TenantEditRequest(
            Title.Trim(),
            IsIndividualEntityType ? "Individual" : "Corporate",
            ContactEmail.Trim(),
            string.IsNullOrWhiteSpace(LegalName) ? null : LegalName.Trim(),
            string.IsNullOrWhiteSpace(TaxOrNationalId) ? null : TaxOrNationalId.Trim(),
            string.IsNullOrWhiteSpace(TaxOffice) ? null : TaxOffice.Trim(),
            string.IsNullOrWhiteSpace(ContactPersonName) ? null : ContactPersonName.Trim(),
            string.IsNullOrWhiteSpace(ContactPhone) ? null : ContactPhone.Trim(),
            SelectedContactMethod.Value,
            SelectedRegion?.RegionId,
            SelectedCountry?.CountryId,
            SelectedProvince?.ProvinceId,
            SelectedDistrict?.DistrictId,
            string.IsNullOrWhiteSpace(PostalCode) ? null : PostalCode.Trim(),
            string.IsNullOrWhiteSpace(AddressLine) ? null : AddressLine.Trim(),
            BillingSameAsContactAddress,
            SelectedBillingCountry?.CountryId,
            SelectedBillingProvince?.ProvinceId,
            SelectedBillingDistrict?.DistrictId,
            string.IsNullOrWhiteSpace(BillingPostalCode) ? null : BillingPostalCode.Trim(),
            string.IsNullOrWhiteSpace(BillingAddressLine) ? null : BillingAddressLine.Trim());
    }

    /// <summary>
    /// Thin wrappers so Revalidate reads the same for email and phone.
    /// </summary>
    private static bool IsValidEmail(string value)
        => EmailValidator.IsValid(value);

    private static bool IsValidPhone(string value)
        => PhoneNumberDeepValidator.IsValid(value);

    /// <summary>Returns true if all validation rules pass.</summary>
    public bool Validate()
    {
        // Reruns the checks before answering, which also replaces any load or create error left in
        // ValidationMessage.
        Revalidate();
        return IsValid;
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure wins. For example, with a blank title and
    /// a bad email, only the title message shows until the title is filled.
    /// </summary>
    private void Revalidate()
    {
        if (string.IsNullOrWhiteSpace(Title))
        {
            SetValidation("Başlık boş olamaz.");
            return;
        }

        if (string.IsNullOrWhiteSpace(ContactEmail) || !IsValidEmail(ContactEmail))
        {
            SetValidation("Geçerli bir iletişim e-postası girin.");
            return;
        }

        // Phone is optional: empty or whitespace passes, and only a value that is entered is
        // checked.
        if (!string.IsNullOrWhiteSpace(ContactPhone) && !IsValidPhone(ContactPhone))
        {
            SetValidation("İletişim telefonu geçerli bir numara olmalı (en az 10 rakam).");
            return;
        }

        // TC Kimlik No (Bireysel) / Vergi Kimlik No (Kurumsal). Optional; only validate when entered.
        if (!string.IsNullOrWhiteSpace(TaxOrNationalId) &&
            !TaxIdentityValidator.IsValid(TaxOrNationalId, IsIndividualEntityType))
        {
            // The message depends on the current entity type, which is why both entity type
            // setters revalidate.
            SetValidation(IsIndividualEntityType
                ? "TC Kimlik No geçerli değil (11 haneli, kontrol basamakları tutmuyor)."
                : "Vergi Kimlik No geçerli değil (10 haneli, kontrol basamağı tutmuyor).");
            return;
        }

        // Reached only when every check passes; this clears the message and sets IsValid to true.
        SetValidation(null);
    }

    private void SetValidation(string? message)
    {
        // Keeps the rule that IsValid is true exactly when there is no message.
        ValidationMessage = message;
        IsValid = message is null;
    }

    /// <summary>
    /// Falls back to Guid.Empty when no session is current.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}
