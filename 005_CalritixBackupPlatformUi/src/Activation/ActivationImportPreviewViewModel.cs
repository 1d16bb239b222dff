/*
 * Backs the preview window for an offline activation file. Initialize copies the submission into
 * read-only snapshot properties, raises one blanket change notice, then starts LoadPreviewAsync
 * without awaiting it. That call asks IActivationRequestService.PreviewOfflineRequestAsync for the
 * server's verdict and copies the product, key, tenant-match, OTP and geography results into their
 * properties. IsLoading starts true and is cleared in a finally block, and CanImport stays false
 * until loading ends with neither a validation error nor a preview-load error. Summary,
 * GeographyDisplay and the other computed properties turn these states into Turkish text, and
 * setters whose values feed them re-announce them by name.
 */
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Activation;

public sealed class ActivationImportPreviewViewModel : ViewModelBase
{
    private readonly IActivationRequestService activationRequestService;

    /// <summary>
    /// Starts true rather than false, so CanImport is already false when the dialog binds, before
    /// Initialize has even started the server request.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Records only whether the file carried a non-blank activation key; the key text is not kept
    /// here. This flag selects the self-service branches of Summary and ActivationKeyDisplay.
    /// </summary>
    private bool hasActivationKeyInFile;

    // Snapshot of the offline file contents, shown read-only here.
    private string companyName = string.Empty;
    private string contactEmail = string.Empty;
    private string productCode = string.Empty;
    /// <summary>
    /// Nullable, unlike the three fields above, because these details may be absent from the
    /// submission; HasUserOrMachineInfo tests the name and machine values.
    /// </summary>
    private string? userFullName;
    private string? userEmail;
    private string? machineName;

    // Şirket profili alanları.
    private string? legalName;
    private string? entityType;
    private string? taxOrNationalId;
    private string? taxOffice;
    private string? contactPersonName;
    private string? contactPhone;
    private string? preferredContactMethod;
    private string? countryIso2Code;
    private string? provinceName;
    private string? districtName;
    private string? postalCode;
    private string? addressLine;
    /// <summary>
    /// A plain flag, yet it alone is enough to make HasProfileInfo true, even when every profile
    /// text field is blank.
    /// </summary>
    private bool billingSameAsContactAddress;
    private string? billingCountryIso2Code;
    private string? billingProvinceName;
    private string? billingDistrictName;
    private string? billingPostalCode;
    private string? billingAddressLine;

    // Server-side validation results - never computed locally; see
    // IActivationRequestService.PreviewOfflineRequestAsync.
    private bool productFound;
    private string? productName;
    /// <summary>
    /// Nullable, so it stays null until LoadPreviewAsync copies the server's value; it is exposed
    /// for display but takes no part in CanImport or Summary.
    /// </summary>
    private bool? activationKeyValid;
    private string? matchedTenantTitle;
    /// <summary>
    /// Chooses between the existing-tenant and new-tenant wording in Summary and, together with
    /// requiresUserOtp, decides whether the OTP text appears.
    /// </summary>
    private bool existingTenantMatch;
    private string? validationError;
    /// <summary>
    /// Set only from the message of an InvalidOperationException caught in LoadPreviewAsync, and
    /// cleared at the start of each load.
    /// </summary>
    private string? previewLoadError;

    // Bölge (Ülke/İl/İlçe) sunucu doğrulamasının sonucu.
    private bool? countryResolved;
    private string? resolvedCountryName;
    private bool? provinceResolved;
    private string? resolvedProvinceName;
    private bool? districtResolved;
    private string? resolvedDistrictName;

    /// <summary>
    /// Read by Summary only when the file has an activation key and an existing tenant matched;
    /// otherwise it changes no text.
    /// </summary>
    private bool requiresUserOtp;

    /// <summary>
    /// Only stores the service; no request runs until Initialize is called with a submission.
    /// </summary>
    public ActivationImportPreviewViewModel(IActivationRequestService activationRequestService)
    {
        this.activationRequestService = activationRequestService;
    }

    /// <summary>
    /// This and the snapshot properties below have private setters, so only Initialize fills them,
    /// each raising its own change notice through SetProperty.
    /// </summary>
    public string CompanyName
    {
        get => companyName;
        private set => SetProperty(ref companyName, value);
    }

    public string ContactEmail
    {
        get => contactEmail;
        private set => SetProperty(ref contactEmail, value);
    }

    public string ProductCode
    {
        get => productCode;
        private set => SetProperty(ref productCode, value);
    }

    public bool HasActivationKeyInFile
    {
        get => hasActivationKeyInFile;
        private set => SetProperty(ref hasActivationKeyInFile, value);
    }

    public string? UserFullName
    {
        get => userFullName;
        private set => SetProperty(ref userFullName, value);
    }

    public string? UserEmail
    {
        get => userEmail;
        private set => SetProperty(ref userEmail, value);
    }

    public string? MachineName
    {
        get => machineName;
        private set => SetProperty(ref machineName, value);
    }

    /// <summary>
    /// Computed, with no change notice of its own; the blank notice in Initialize makes bindings
    /// re-read it. A submission with only UserEmail set yields false, because only the name and the
    /// machine are tested.
    /// </summary>
    public bool HasUserOrMachineInfo =>
        !string.IsNullOrWhiteSpace(UserFullName)
        || !string.IsNullOrWhiteSpace(MachineName);

    public string? LegalName
    {
        get => legalName;
        private set => SetProperty(ref legalName, value);
    }

    public string? EntityType
    {
        get => entityType;
        private set => SetProperty(ref entityType, value);
    }

    public string? TaxOrNationalId
    {
        get => taxOrNationalId;
        private set => SetProperty(ref taxOrNationalId, value);
    }

    public string? TaxOffice
    {
        get => taxOffice;
        private set => SetProperty(ref taxOffice, value);
    }

    public string? ContactPersonName
    {
        get => contactPersonName;
        private set => SetProperty(ref contactPersonName, value);
    }

    public string? ContactPhone
    {
        get => contactPhone;
        private set => SetProperty(ref contactPhone, value);
    }

    public string? PreferredContactMethod
    {
        get => preferredContactMethod;
        private set => SetProperty(ref preferredContactMethod, value);
    }

    public string? CountryIso2Code
    {
        get => countryIso2Code;
        private set => SetProperty(ref countryIso2Code, value);
    }

    public string? ProvinceName
    {
        get => provinceName;
        private set => SetProperty(ref provinceName, value);
    }

    public string? DistrictName
    {
        get => districtName;
        private set => SetProperty(ref districtName, value);
    }

    public string? PostalCode
    {
        get => postalCode;
        private set => SetProperty(ref postalCode, value);
    }

    public string? AddressLine
    {
        get => addressLine;
        private set => SetProperty(ref addressLine, value);
    }

    public bool BillingSameAsContactAddress
    {
        get => billingSameAsContactAddress;
        private set => SetProperty(ref billingSameAsContactAddress, value);
    }

    /// <summary>
    /// Computed from the flag, so bindings pick up a new value only through the blank notice raised
    /// in Initialize.
    /// </summary>
    public string BillingSameAsContactAddressDisplay
        => BillingSameAsContactAddress ? "Evet (İletişim Adresi ile aynı)" : "Hayır";

    public string? BillingCountryIso2Code
    {
        get => billingCountryIso2Code;
        private set => SetProperty(ref billingCountryIso2Code, value);
    }

    public string? BillingProvinceName
    {
        get => billingProvinceName;
        private set => SetProperty(ref billingProvinceName, value);
    }

    public string? BillingDistrictName
    {
        get => billingDistrictName;
        private set => SetProperty(ref billingDistrictName, value);
    }

    public string? BillingPostalCode
    {
        get => billingPostalCode;
        private set => SetProperty(ref billingPostalCode, value);
    }

    public string? BillingAddressLine
    {
        get => billingAddressLine;
        private set => SetProperty(ref billingAddressLine, value);
    }

    /// <summary>
    /// True when any listed contact, address or billing text is non-blank or the billing-same flag
    /// is set. Like the other computed flags, it depends on Initialize's blank notice to be
    /// re-read.
    /// </summary>
    public bool HasProfileInfo =>
        !string.IsNullOrWhiteSpace(LegalName)
        || !string.IsNullOrWhiteSpace(TaxOrNationalId)
        || !string.IsNullOrWhiteSpace(TaxOffice)
        || !string.IsNullOrWhiteSpace(ContactPersonName)
        || !string.IsNullOrWhiteSpace(ContactPhone)
        || !string.IsNullOrWhiteSpace(CountryIso2Code)
        || !string.IsNullOrWhiteSpace(ProvinceName)
        || !string.IsNullOrWhiteSpace(DistrictName)
        || !string.IsNullOrWhiteSpace(PostalCode)
        || !string.IsNullOrWhiteSpace(AddressLine)
        || BillingSameAsContactAddress
        || !string.IsNullOrWhiteSpace(BillingCountryIso2Code)
        || !string.IsNullOrWhiteSpace(BillingProvinceName)
        || !string.IsNullOrWhiteSpace(BillingDistrictName)
        || !string.IsNullOrWhiteSpace(BillingPostalCode)
        || !string.IsNullOrWhiteSpace(BillingAddressLine);

    /// <summary>True until <see cref="LoadPreviewAsync"/>'s server response lands -
    /// <see cref="CanImport"/> stays false while this is true so this window's Import button
    /// can't be clicked before the server has actually decided whether the submission is valid
    /// at all.</summary>
    public bool IsLoading
    {
        get => isLoading;
        // SetProperty returns true only on a real change, and only then are CanImport and Summary
        // re-announced, since both read IsLoading.
        private set
        {
            if (SetProperty(ref isLoading, value))
            {
                OnPropertyChanged(nameof(CanImport));
                OnPropertyChanged(nameof(Summary));
            }
        }
    }

    public bool ProductFound
    {
        get => productFound;
        private set => SetProperty(ref productFound, value);
    }

    public string? ProductName
    {
        get => productName;
        private set => SetProperty(ref productName, value);
    }

    public bool? ActivationKeyValid
    {
        get => activationKeyValid;
        private set => SetProperty(ref activationKeyValid, value);
    }

    /// <summary>The EXISTING tenant the submission matched - null/false means approving it
    /// will create a brand NEW tenant instead of updating an existing one.</summary>
    public string? MatchedTenantTitle
    {
        get => matchedTenantTitle;
        private set => SetProperty(ref matchedTenantTitle, value);
    }

    public bool ExistingTenantMatch
    {
        get => existingTenantMatch;
        private set => SetProperty(ref existingTenantMatch, value);
    }

    public bool RequiresUserOtp
    {
        get => requiresUserOtp;
        private set => SetProperty(ref requiresUserOtp, value);
    }

    /// <summary>
    /// Each geography setter re-announces GeographyDisplay, because that text is built from these
    /// six values and raises no notice by itself.
    /// </summary>
    public bool? CountryResolved
    {
        get => countryResolved;
        private set
        {
            if (SetProperty(ref countryResolved, value))
            {
                OnPropertyChanged(nameof(GeographyDisplay));
            }
        }
    }

    public string? ResolvedCountryName
    {
        get => resolvedCountryName;
        private set
        {
            if (SetProperty(ref resolvedCountryName, value))
            {
                OnPropertyChanged(nameof(GeographyDisplay));
            }
        }
    }

    public bool? ProvinceResolved
    {
        get => provinceResolved;
        private set
        {
            if (SetProperty(ref provinceResolved, value))
            {
                OnPropertyChanged(nameof(GeographyDisplay));
            }
        }
    }

    public string? ResolvedProvinceName
    {
        get => resolvedProvinceName;
        private set
        {
            if (SetProperty(ref resolvedProvinceName, value))
            {
                OnPropertyChanged(nameof(GeographyDisplay));
            }
        }
    }

    public bool? DistrictResolved
    {
        get => districtResolved;
        private set
        {
            if (SetProperty(ref districtResolved, value))
            {
                OnPropertyChanged(nameof(GeographyDisplay));
            }
        }
    }

    public string? ResolvedDistrictName
    {
        get => resolvedDistrictName;
        private set
        {
            if (SetProperty(ref resolvedDistrictName, value))
            {
                OnPropertyChanged(nameof(GeographyDisplay));
            }
        }
    }

    /// <summary>
    /// Tests only the submitted country code, so it is true even while the server has not yet
    /// resolved it or has reported no match.
    /// </summary>
    public bool HasGeography => !string.IsNullOrWhiteSpace(CountryIso2Code);

    /// <summary>Null when no country was submitted. While the server's response hasn't landed
    /// yet (<see cref="CountryResolved"/> null) the text says so - it shows real
    /// server-confirmed values only, never a guess computed here. When a submitted value didn't
    /// match a server-known row the text calls that out explicitly (will be inserted as NEW on
    /// approval) rather than silently rendering the raw value as if it matched.</summary>
    public string? GeographyDisplay
    {
        // Checks run in a fixed order and the first match wins. For example, take a country
        // resolved as true, ProvinceName 'A' and ProvinceResolved false. The text is then the
        // resolved country name, a slash, 'A' and the unmatched-province note.
        get
        {
            if (string.IsNullOrWhiteSpace(CountryIso2Code))
                return null;
            // Null here also covers the time before LoadPreviewAsync has copied the server result.
            if (CountryResolved == null)
                return $"{CountryIso2Code} (sunucu doğrulaması bekleniyor...)";
            if (CountryResolved == false)
                return $"{CountryIso2Code} - EŞLEŞEN ÜLKE BULUNAMADI";
            // With no province submitted, only the server's country name is shown, even if a
            // district name was submitted.
            if (string.IsNullOrWhiteSpace(ProvinceName))
                return ResolvedCountryName;
            // Only false counts as unmatched; a null ProvinceResolved falls through to the
            // branches that print ResolvedProvinceName.
            if (ProvinceResolved == false)
                return $"{ResolvedCountryName} / {ProvinceName} - İL EŞLEŞMEDİ (onaylandığında yeni il olarak kaydedilecek)";
            if (string.IsNullOrWhiteSpace(DistrictName))
                return $"{ResolvedCountryName} / {ResolvedProvinceName}";
            // Same rule as for the province: only false adds the unmatched-district note, and null
            // reaches the final fully resolved line.
            if (DistrictResolved == false)
                return $"{ResolvedCountryName} / {ResolvedProvinceName} / {DistrictName} - İLÇE EŞLEŞMEDİ (onaylandığında yeni ilçe olarak kaydedilecek)";
            return $"{ResolvedCountryName} / {ResolvedProvinceName} / {ResolvedDistrictName}";
        }
    }

    public string? ValidationError
    {
        get => validationError;
        private set
        {
            // A change here re-announces all five dependents, since each of them reads
            // ValidationError directly or through HasValidationError.
            if (SetProperty(ref validationError, value))
            {
                OnPropertyChanged(nameof(HasValidationError));
                OnPropertyChanged(nameof(CanImport));
                OnPropertyChanged(nameof(Summary));
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(IsHealthy));
            }
        }
    }

    public bool HasValidationError => !string.IsNullOrWhiteSpace(ValidationError);

    /// <summary>Set (not <see cref="ValidationError"/>) when the preview request itself failed
    /// outright (server/network error) rather than the submission being individually invalid -
    /// see <see cref="LoadPreviewAsync"/>. Distinct from <see cref="ValidationError"/> so
    /// <see cref="Summary"/> can say "retry/go back" instead of describing the opened file's
    /// own problems.</summary>
    public string? PreviewLoadError
    {
        get => previewLoadError;
        private set
        {
            if (SetProperty(ref previewLoadError, value))
            {
                OnPropertyChanged(nameof(HasPreviewLoadError));
                OnPropertyChanged(nameof(CanImport));
                OnPropertyChanged(nameof(Summary));
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(IsHealthy));
            }
        }
    }

    public bool HasPreviewLoadError => !string.IsNullOrWhiteSpace(PreviewLoadError);

    /// <summary>True whenever ANY error state is present (file-level validation failure OR a
    /// failed preview request) - mirrors <see cref="IsHealthy"/> the other way around.</summary>
    public bool HasError => HasValidationError || HasPreviewLoadError;

    /// <summary>True only when BOTH layers passed (file-level validation and the server's own
    /// preview decision) - the mirror image of <see cref="HasError"/>.</summary>
    public bool IsHealthy => !HasError;

    /// <summary>
    /// All three conditions must hold. After a failed request, IsLoading is false but
    /// HasPreviewLoadError is true, so importing stays blocked; a submission the server marks
    /// invalid blocks it the same way.
    /// </summary>
    public bool CanImport => !IsLoading && !HasValidationError && !HasPreviewLoadError;

    /// <summary>
    /// Copies the snapshot first, then raises the blanket notice, then starts the server preview,
    /// so the window shows the file contents while the request is running. Calling it again repeats
    /// the copy and starts a new preview.
    /// </summary>
    public void Initialize(ActivationRequestOfflineSubmission submission)
    {
        CompanyName = submission.CompanyName;
        ContactEmail = submission.ContactEmail;
        ProductCode = submission.ProductCode;
        HasActivationKeyInFile = !string.IsNullOrWhiteSpace(submission.ActivationKey);
        UserFullName = submission.UserFullName;
        UserEmail = submission.UserEmail;
        MachineName = submission.MachineName;
        LegalName = submission.LegalName;
        EntityType = submission.EntityType;
        TaxOrNationalId = submission.TaxOrNationalId;
        TaxOffice = submission.TaxOffice;
        ContactPersonName = submission.ContactPersonName;
        ContactPhone = submission.ContactPhone;
        PreferredContactMethod = submission.PreferredContactMethod;
        CountryIso2Code = submission.CountryIso2Code;
        ProvinceName = submission.ProvinceName;
        DistrictName = submission.DistrictName;
        PostalCode = submission.PostalCode;
        AddressLine = submission.AddressLine;
        BillingSameAsContactAddress = submission.BillingSameAsContactAddress;
        BillingCountryIso2Code = submission.BillingCountryIso2Code;
        BillingProvinceName = submission.BillingProvinceName;
        BillingDistrictName = submission.BillingDistrictName;
        BillingPostalCode = submission.BillingPostalCode;
        BillingAddressLine = submission.BillingAddressLine;
        // The caller fills the snapshot after the dialog has bound it; an empty name re-reads
        // every binding, including the computed flags and texts that have no notice of their own.
        OnPropertyChanged(string.Empty);

        // The task is discarded, so Initialize returns before the server answers; results reach
        // the window through the property setters as they are assigned.
        _ = LoadPreviewAsync(submission);
    }

    /// <summary>
    /// Resets the loading flag and any earlier load error first, so each call begins in the loading
    /// state with no load error shown.
    /// </summary>
    private async Task LoadPreviewAsync(ActivationRequestOfflineSubmission submission)
    {
        IsLoading = true;
        PreviewLoadError = null;
        try
        {
            // Product, key, tenant and geography results come only from this response; if the call
            // throws, none of the assignments below run.
            var preview = await activationRequestService.PreviewOfflineRequestAsync(submission);
            ProductFound = preview.ProductFound;
            ProductName = preview.ProductName;
            ActivationKeyValid = preview.ActivationKeyValid;
            MatchedTenantTitle = preview.MatchedTenantTitle;
            ExistingTenantMatch = preview.ExistingTenantMatch;
            RequiresUserOtp = preview.RequiresUserOtp;
            CountryResolved = preview.CountryResolved;
            ResolvedCountryName = preview.ResolvedCountryName;
            ProvinceResolved = preview.ProvinceResolved;
            ResolvedProvinceName = preview.ResolvedProvinceName;
            DistrictResolved = preview.DistrictResolved;
            ResolvedDistrictName = preview.ResolvedDistrictName;
            // Assigned after the other results; its setter re-announces CanImport and Summary,
            // which then read the values copied above.
            ValidationError = preview.ValidationError;
        }
        catch (InvalidOperationException ex)
        {
            // The preview request itself failed - surfaced via PreviewLoadError ONLY, NOT
            // folded into the submission's own ValidationError, so Summary doesn't describe
            // this as a problem with the opened file itself. CanImport stays false (requires
            // both flags clear), so the Import button can't be clicked.
            PreviewLoadError = ex.Message;
        }
        finally
        {
            // Runs on success and on the caught failure. The tenant, product and OTP setters do
            // not announce Summary, so this change is what makes bindings re-read Summary with the
            // final values.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Checks run in priority order: loading, failed request, server validation error, then the
    /// self-service branches when the file has a key, and finally the approval-queue branches. For
    /// example, with a key in the file and no tenant match, the immediate-approval text is returned
    /// whatever RequiresUserOtp holds.
    /// </summary>
    public string Summary
    {
        get
        {
            if (IsLoading)
            {
                return "Sunucu tarafında doğrulanıyor...";
            }

            if (HasPreviewLoadError)
            {
                return "Önizleme alınamadı: " + PreviewLoadError;
            }

            if (HasValidationError)
            {
                // HasValidationError has just confirmed a non-blank value, so the null-forgiving
                // operator holds here.
                return ValidationError!;
            }

            if (HasActivationKeyInFile)
            {
                // Only a matched EXISTING tenant can still need the OTP round-trip.
                if (ExistingTenantMatch && RequiresUserOtp)
                {
                    return $"Bu talep '{MatchedTenantTitle}' kiracısına bağlanacak AMA bu kullanıcı/makine bu kiracı için YENİ - önce kullanıcının kendi e-postasına bir doğrulama kodu (OTP) gönderilecek. Kullanıcı kodu doğrulayana kadar HİÇBİR aktivasyon belgesi üretilmeyecek/gönderilmeyecek.";
                }

                if (!ExistingTenantMatch)
                {
                    return "Bu talep insan onayı beklemeden anında onaylanacak.";
                }

                // Reached only with a matched tenant and no OTP requirement; the text names both
                // the tenant and ProductName.
                return $"Bu talep insan onayı BEKLEMEDEN anında onaylanacak ve '{MatchedTenantTitle}' kiracısına '{ProductName}' için aktivasyon belgesi üretilecek.";
            }

            // Without a key in the file the request goes to the approval queue, and the wording
            // depends only on ExistingTenantMatch.
            return ExistingTenantMatch
                ? $"Bu talep onay kuyruğuna eklenecek. Onaylandığında var olan '{MatchedTenantTitle}' kiracısına bağlanacak."
                : "Bu talep onay kuyruğuna eklenecek. Onaylandığında bu şirket adına eşleşen bir kiracı bulunamadığından YENİ bir kiracı oluşturulacak.";
        }
    }

    /// <summary>
    /// Computed from HasActivationKeyInFile and refreshed through the blank notice in Initialize.
    /// </summary>
    public string ActivationKeyDisplay => HasActivationKeyInFile
        ? "Var (self-servis - admin onayı BEKLEMEDEN işlenecek)"
        : "Yok (admin onayı gerekecek)";
}
