namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// UI request model for editing a tenant.
/// </summary>
public sealed record TenantEditRequest(
    string Title,
    string EntityType,
    string ContactEmail,
    string LegalName,
    string TaxOrNationalId,
    string TaxOffice,
    string ContactPersonName,
    string ContactPhone,
    string PreferredContactMethod,
    Guid? RegionId,
    Guid? CountryId,
    Guid? ProvinceId,
    Guid? DistrictId,
    string PostalCode,
    string AddressLine,
    bool BillingSameAsContactAddress,
    Guid? BillingCountryId,
    Guid? BillingProvinceId,
    Guid? BillingDistrictId,
    string BillingPostalCode,
    string BillingAddressLine);
