/*
 * Holds one read-only tenant for the admin list, including contact, location and billing-address
 * fields. The computed properties turn raw values into the Turkish texts the grid shows: status,
 * entity type, contact method, activation-key state and a combined location.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Admin listesi için salt okunur tenant satırı.
/// </summary>
public sealed class TenantRow
{
    public required string TenantId { get; init; }

    public required string Title { get; init; }

    public string? LegalName { get; init; }

    public required string EntityType { get; init; }

    public string? TaxOrNationalId { get; init; }

    public string? TaxOffice { get; init; }

    public required string ContactEmail { get; init; }

    public string? ContactPersonName { get; init; }

    public string? ContactPhone { get; init; }

    public required string PreferredContactMethod { get; init; }

    public bool IsActive { get; init; }

    public DateTimeOffset? ExpiresAtUtc { get; init; }

    public int MaxUsers { get; init; }

    public int SubscriptionCount { get; init; }

    public int MachineCount { get; init; }

    public int UserCount { get; init; }

    public uint Version { get; init; }

    public string? RegionId { get; init; }

    public string? RegionName { get; init; }

    public string? CountryId { get; init; }

    public string? CountryName { get; init; }

    public string? ProvinceId { get; init; }

    public string? ProvinceName { get; init; }

    public string? DistrictId { get; init; }

    public string? DistrictName { get; init; }

    public string? PostalCode { get; init; }

    public string? AddressLine { get; init; }

    public bool BillingSameAsContactAddress { get; init; }

    public string? BillingCountryId { get; init; }

    public string? BillingCountryName { get; init; }

    public string? BillingProvinceId { get; init; }

    public string? BillingProvinceName { get; init; }

    public string? BillingDistrictId { get; init; }

    public string? BillingDistrictName { get; init; }

    public string? BillingPostalCode { get; init; }

    public string? BillingAddressLine { get; init; }

    public string StatusText => IsActive ? "Aktif" : "Pasif";

    /// <summary>
    /// Only "Corporate" and "Individual" are translated. Any other value is shown unchanged.
    /// </summary>
    public string EntityTypeText => EntityType switch
    {
        "Corporate" => "Tüzel",
        "Individual" => "Özel",
        _ => EntityType,
    };

    /// <summary>
    /// Values outside the three listed ones are shown as they arrive.
    /// </summary>
    public string PreferredContactMethodText => PreferredContactMethod switch
    {
        "Email" => "E-posta",
        "Sms" => "SMS",
        "WhatsApp" => "WhatsApp",
        _ => PreferredContactMethod,
    };

    public bool HasActivationKey { get; init; }

    public DateTimeOffset? ActivationKeyIssuedAtUtc { get; init; }

    /// <summary>
    /// There are three outcomes. No key gives "Yok". A key with an issue time gives "Var" plus the
    /// local time as dd.MM.yyyy HH:mm. A key without a time gives just "Var".
    /// </summary>
    public string ActivationKeyStatusDisplay => HasActivationKey
        ? ActivationKeyIssuedAtUtc is { } issued
            ? $"Var ({issued.LocalDateTime:dd.MM.yyyy HH:mm})"
            : "Var"
        : "Yok";

    /// <summary>Bölge / ülke / il — liste satırında kısa konum özeti.</summary>
    public string LocationDisplay
    {
        get
        {
            // Only region, country and province are checked here. A row with just a district name
            // still shows "-".
            if (RegionName is null && CountryName is null && ProvinceName is null)
            {
                return "-";
            }

            // Parts are added from smallest to largest, district then province then country, and
            // blank names are skipped.
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(DistrictName))
            {
                parts.Add(DistrictName!);
            }

            if (!string.IsNullOrWhiteSpace(ProvinceName))
            {
                parts.Add(ProvinceName!);
            }

            if (!string.IsNullOrWhiteSpace(CountryName))
            {
                parts.Add(CountryName!);
            }

            var regionPart = parts.Count > 0 ? string.Join(", ", parts) : null;
            // For example, region "West" with district "D", province "P" and country "C" gives
            // "West (D, P, C)". A region alone gives "West". No region gives "D, P, C". Non-null
            // but blank names with no region give "-".
            return RegionName is null
                ? regionPart ?? "-"
                : regionPart is null
                    ? RegionName
                    : $"{RegionName} ({regionPart})";
        }
    }
}
