/*
 * Holds a tenant's profile and account state: display and legal identity, tax identity, contact
 * data, a contact address, a billing address that can mirror it, user limits with optional
 * overrides, an activation key hash and an active flag. The constructor is private, so outside
 * code builds a tenant only through Create, which starts it active with no location, no billing
 * address, no overrides and no activation key. The mutators trim optional text and turn blank
 * input into null. Where a mutator validates, it does so before assigning, so a thrown
 * DomainException leaves the tenant unchanged. ChangeStatus flips the active flag and returns a
 * TenantStatusChange that the caller must store.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Geography;
using Calritix.Backup.Platform.Domain.Regions;
using Calritix.Platform.Validation;

namespace Calritix.Backup.Platform.Domain.Tenants;

public sealed class Tenant : Entity<TenantId>
{
    /// <summary>
    /// Stores every argument exactly as given, with no checks, so any code in this class that calls
    /// it must normalize and validate first, as Create does.
    /// </summary>
    private Tenant(
        TenantId id,
        string title,
        string legalName,
        TenantEntityType entityType,
        string taxOrNationalId,
        string taxOffice,
        string contactEmail,
        string contactPersonName,
        string contactPhone,
        TenantContactMethod preferredContactMethod,
        bool isActive,
        int maxUsers,
        DateTimeOffset createdAtUtc,
        RegionId? regionId,
        CountryId? countryId,
        ProvinceId? provinceId,
        DistrictId? districtId,
        string? postalCode,
        string addressLine,
        bool billingSameAsContactAddress,
        CountryId? billingCountryId,
        ProvinceId? billingProvinceId,
        DistrictId? billingDistrictId,
        string? billingPostalCode,
        string? billingAddressLine,
        UserLimitPolicy? userLimitPolicyOverride,
        double? maxUserOveragePercentageOverride,
        string? activationKeyHash,
        DateTimeOffset? activationKeyIssuedAtUtc)
        : base(id)
    {
        Title = title;
        LegalName = legalName;
        EntityType = entityType;
        TaxOrNationalId = taxOrNationalId;
        TaxOffice = taxOffice;
        ContactEmail = contactEmail;
        ContactPersonName = contactPersonName;
        ContactPhone = contactPhone;
        PreferredContactMethod = preferredContactMethod;
        IsActive = isActive;
        MaxUsers = maxUsers;
        CreatedAtUtc = createdAtUtc;
        RegionId = regionId;
        CountryId = countryId;
        ProvinceId = provinceId;
        DistrictId = districtId;
        PostalCode = postalCode;
        AddressLine = addressLine;
        BillingSameAsContactAddress = billingSameAsContactAddress;
        BillingCountryId = billingCountryId;
        BillingProvinceId = billingProvinceId;
        BillingDistrictId = billingDistrictId;
        BillingPostalCode = billingPostalCode;
        BillingAddressLine = billingAddressLine;
        UserLimitPolicyOverride = userLimitPolicyOverride;
        MaxUserOveragePercentageOverride = maxUserOveragePercentageOverride;
        ActivationKeyHash = activationKeyHash;
        ActivationKeyIssuedAtUtc = activationKeyIssuedAtUtc;
    }

    /// <summary>
    /// Stored as Guard.NotEmpty returns it; this class does not trim it the way it trims the
    /// optional text fields.
    /// </summary>
    public string Title { get; private set; }
    public string? LegalName { get; private set; }
    public TenantEntityType EntityType { get; private set; }
    public string? TaxOrNationalId { get; private set; }
    public string? TaxOffice { get; private set; }
    public string ContactEmail { get; private set; }
    public string? ContactPersonName { get; private set; }
    public string? ContactPhone { get; private set; }
    public TenantContactMethod PreferredContactMethod { get; private set; }
    public bool IsActive { get; private set; }
    /// <summary>
    /// Create and SetUserLimit both pass this through Guard.NotNegative, so zero is accepted.
    /// </summary>
    public int MaxUsers { get; private set; }
    /// <summary>
    /// Has no setter, so it keeps the value given to Create; the code does not convert it to UTC.
    /// </summary>
    public DateTimeOffset CreatedAtUtc { get; }
    public RegionId? RegionId { get; private set; }
    public CountryId? CountryId { get; private set; }
    public ProvinceId? ProvinceId { get; private set; }
    public DistrictId? DistrictId { get; private set; }
    public string? PostalCode { get; private set; }
    public string? AddressLine { get; private set; }
    /// <summary>
    /// While true, UpdateLocation and UpdateBillingAddress keep the Billing* properties as a copy
    /// of the contact address; RegionId has no billing counterpart and is never copied.
    /// </summary>
    public bool BillingSameAsContactAddress { get; private set; }
    public CountryId? BillingCountryId { get; private set; }
    public ProvinceId? BillingProvinceId { get; private set; }
    public DistrictId? BillingDistrictId { get; private set; }
    public string? BillingPostalCode { get; private set; }
    public string? BillingAddressLine { get; private set; }
    public UserLimitPolicy? UserLimitPolicyOverride { get; private set; }
    public double? MaxUserOveragePercentageOverride { get; private set; }

    /// <summary>
    /// Only a hash is kept, and IssueActivationKey overwrites both the hash and its timestamp, so
    /// issuing again replaces the previous key.
    /// </summary>
    public string? ActivationKeyHash { get; private set; }
    public DateTimeOffset? ActivationKeyIssuedAtUtc { get; private set; }

    /// <summary>
    /// Arguments are evaluated left to right, so the first invalid one decides which exception is
    /// thrown: title, then tax id, then email, then phone, then maxUsers. The tax id is checked
    /// against the given entityType. An optional argument that is blank becomes null and is never
    /// validated; for example, a taxOffice of "   " is stored as null and " Merkez " as "Merkez".
    /// BillingSameAsContactAddress starts false.
    /// </summary>
    public static Tenant Create(
        string title,
        TenantEntityType entityType,
        string contactEmail,
        int maxUsers,
        DateTimeOffset createdAtUtc,
        string? legalName = null,
        string? taxOrNationalId = null,
        string? taxOffice = null,
        string? contactPersonName = null,
        string? contactPhone = null,
        TenantContactMethod preferredContactMethod = TenantContactMethod.Email)
        => new(
            TenantId.New(),
            Guard.NotEmpty(title, nameof(title)),
            string.IsNullOrWhiteSpace(legalName) ? null : legalName.Trim(),
            entityType,
            string.IsNullOrWhiteSpace(taxOrNationalId) ? null : ValidateTaxOrNationalId(taxOrNationalId, entityType),
            string.IsNullOrWhiteSpace(taxOffice) ? null : taxOffice.Trim(),
            ValidateContactEmail(Guard.NotEmpty(contactEmail, nameof(contactEmail))),
            string.IsNullOrWhiteSpace(contactPersonName) ? null : contactPersonName.Trim(),
            string.IsNullOrWhiteSpace(contactPhone) ? null : ValidateContactPhone(contactPhone),
            preferredContactMethod,
            true,
            Guard.NotNegative(maxUsers, nameof(maxUsers)),
            createdAtUtc,
            null,
            null,
            null,
            null,
            null,
            null,
            false,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null);

    /// <summary>
    /// The title is not trimmed here, unlike the optional fields.
    /// </summary>
    public void Rename(string title) => Title = Guard.NotEmpty(title, nameof(title));
    public void SetLegalName(string? legalName) => LegalName = string.IsNullOrWhiteSpace(legalName) ? null : legalName.Trim();
    /// <summary>
    /// The value is trimmed and validated before the assignment, so a rejected address leaves the
    /// old ContactEmail in place.
    /// </summary>
    public void ChangeContactEmail(string contactEmail) => ContactEmail = ValidateContactEmail(Guard.NotEmpty(contactEmail, nameof(contactEmail)));

    public void ChangeContactDetails(
        string? contactPersonName,
        string? contactPhone,
        TenantContactMethod preferredContactMethod)
    {
        // The phone is checked and normalized before anything is assigned. If the method is Sms or
        // WhatsApp, a phone is required; for example, WhatsApp with "   " gives a null phone and
        // the call throws with no change. With Email and a blank phone, ContactPhone is cleared.
        var normalizedPhone = string.IsNullOrWhiteSpace(contactPhone) ? null : ValidateContactPhone(contactPhone);
        if ((preferredContactMethod == TenantContactMethod.Sms || preferredContactMethod == TenantContactMethod.WhatsApp)
            && normalizedPhone is null)
        {
            throw new DomainException("SMS veya WhatsApp iletişim yöntemi seçiliyken telefon numarası girilmelidir.");
        }

        ContactPersonName = string.IsNullOrWhiteSpace(contactPersonName) ? null : contactPersonName.Trim();
        ContactPhone = normalizedPhone;
        PreferredContactMethod = preferredContactMethod;
    }

    public void UpdateLocation(
        RegionId? regionId,
        CountryId? countryId,
        ProvinceId? provinceId,
        DistrictId? districtId,
        string? postalCode,
        string? addressLine)
    {
        // All six values are replaced on every call, so passing null clears a field rather than
        // keeping it.
        RegionId = regionId;
        CountryId = countryId;
        ProvinceId = provinceId;
        DistrictId = districtId;
        PostalCode = string.IsNullOrWhiteSpace(postalCode) ? null : postalCode.Trim();
        AddressLine = string.IsNullOrWhiteSpace(addressLine) ? null : addressLine.Trim();

        // The copy runs after normalization, so the billing address gets the same trimmed values.
        // While mirroring is off, moving the contact address leaves billing untouched.
        if (BillingSameAsContactAddress)
        {
            BillingCountryId = CountryId;
            BillingProvinceId = ProvinceId;
            BillingDistrictId = DistrictId;
            BillingPostalCode = PostalCode;
            BillingAddressLine = AddressLine;
        }
    }

    public void UpdateBillingAddress(
        bool sameAsContactAddress,
        CountryId? billingCountryId,
        ProvinceId? billingProvinceId,
        DistrictId? billingDistrictId,
        string? billingPostalCode,
        string? billingAddressLine)
    {
        // The flag is saved first. When it is true, the billing arguments are ignored and the
        // current contact address is copied; when it is false, the given billing values are stored
        // and kept apart from later location changes.
        BillingSameAsContactAddress = sameAsContactAddress;
        if (sameAsContactAddress)
        {
            BillingCountryId = CountryId;
            BillingProvinceId = ProvinceId;
            BillingDistrictId = DistrictId;
            BillingPostalCode = PostalCode;
            BillingAddressLine = AddressLine;
            return;
        }

        BillingCountryId = billingCountryId;
        BillingProvinceId = billingProvinceId;
        BillingDistrictId = billingDistrictId;
        BillingPostalCode = string.IsNullOrWhiteSpace(billingPostalCode) ? null : billingPostalCode.Trim();
        BillingAddressLine = string.IsNullOrWhiteSpace(billingAddressLine) ? null : billingAddressLine.Trim();
    }

    public void ChangeLegalIdentity(TenantEntityType entityType, string taxOrNationalId, string? taxOffice)
    {
        // The id is validated against the new entityType before EntityType is assigned. A switch
        // to Individual with an id that fails the individual rule therefore throws and keeps both
        // the old type and the old id. TaxOffice is always replaced, and a blank value becomes
        // null.
        TaxOrNationalId = ValidateTaxOrNationalId(Guard.NotEmpty(taxOrNationalId, nameof(taxOrNationalId)), entityType);
        EntityType = entityType;
        TaxOffice = string.IsNullOrWhiteSpace(taxOffice) ? null : taxOffice.Trim();
    }

    /// <summary>
    /// Only TenantEntityType.Individual selects the individual rule; every other entity type is
    /// checked with the non-individual rule. The trimmed value is returned so that it, and not the
    /// raw input, gets stored.
    /// </summary>
    private static string ValidateTaxOrNationalId(string taxOrNationalId, TenantEntityType entityType)
    {
        var normalized = taxOrNationalId.Trim();
        var isIndividual = entityType == TenantEntityType.Individual;

        if (!TaxIdentityValidator.IsValid(normalized, isIndividual))
        {
            throw new DomainException(isIndividual
                ? "Tax or national id is not a valid TC Kimlik No."
                : "Tax or national id is not a valid VKN.");
        }

        return normalized;
    }

    /// <summary>
    /// Returns the trimmed value that passed validation, so stored emails have no surrounding
    /// whitespace.
    /// </summary>
    private static string ValidateContactEmail(string contactEmail)
    {
        var normalized = contactEmail.Trim();

        if (!EmailValidator.IsValid(normalized))
        {
            throw new DomainException("Contact email is not a valid email address.");
        }

        return normalized;
    }

    /// <summary>
    /// Trims before validating and returns the trimmed value; callers decide beforehand whether a
    /// blank phone becomes null.
    /// </summary>
    private static string ValidateContactPhone(string contactPhone)
    {
        var normalized = contactPhone.Trim();

        if (!PhoneValidator.IsValid(normalized))
        {
            throw new DomainException("Contact phone is not a valid phone number.");
        }

        return normalized;
    }
    /// <summary>
    /// Zero is accepted; a negative value is rejected by Guard.NotNegative and the old limit stays.
    /// </summary>
    public void SetUserLimit(int maxUsers) => MaxUsers = Guard.NotNegative(maxUsers, nameof(maxUsers));

    /// <summary>
    /// Null clears the override; any policy value is stored without further checks.
    /// </summary>
    public void OverrideUserLimitPolicy(UserLimitPolicy? policy) => UserLimitPolicyOverride = policy;

    /// <summary>
    /// Null clears the override and zero is allowed; for example, -5 throws and keeps the previous
    /// value.
    /// </summary>
    public void OverrideMaxUserOveragePercentage(double? percentage)
    {
        if (percentage.HasValue && percentage.Value < 0)
        {
            throw new DomainException("Max user overage percentage cannot be negative.");
        }

        MaxUserOveragePercentageOverride = percentage;
    }
    /// <summary>
    /// The hash must pass Guard.NotEmpty; issuedAtUtc is stored unchecked.
    /// </summary>
    public void IssueActivationKey(string activationKeyHash, DateTimeOffset issuedAtUtc)
    {
        ActivationKeyHash = Guard.NotEmpty(activationKeyHash, nameof(activationKeyHash));
        ActivationKeyIssuedAtUtc = issuedAtUtc;
    }

    public TenantStatusChange ChangeStatus(bool isActive, TenantStatusChangeReason reason, string? note, Guid changedByPlatformUserId, DateTimeOffset changedAtUtc)
    {
        // Setting the state the tenant already has is rejected, so every returned change record
        // shows a real transition.
        if (IsActive == isActive)
        {
            throw new DomainException(isActive ? "Tenant is already active." : "Tenant is already inactive.");
        }

        // The record is built from the current IsActive before the flag flips. If Create throws
        // (for example, reason Other with no note), IsActive stays as it was.
        var change = TenantStatusChange.Create(Id, IsActive, isActive, reason, note, changedByPlatformUserId, changedAtUtc);
        IsActive = isActive;
        return change;
    }
}
