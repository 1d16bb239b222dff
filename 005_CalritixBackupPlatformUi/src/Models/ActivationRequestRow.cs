/*
 * Display row for one activation request, holding the company, contact, address, billing, user and
 * machine details as init-only values. RequestId, CompanyName, ContactEmail, Status and StatusText
 * are required, so any object initializer must set them. All other members are optional.
 */
using Calritix.Backup.Shared;

namespace Calritix.Backup.Platform.Ui.Models;

public sealed class ActivationRequestRow
{
    public required string RequestId { get; init; }
    public string? ProductName { get; init; }
    public required string CompanyName { get; init; }
    public required string ContactEmail { get; init; }
    public string? TenantId { get; init; }
    /// <summary>
    /// Not required, so an unset value stays default(DateTimeOffset) rather than null, unlike
    /// DecidedAtUtc.
    /// </summary>
    public DateTimeOffset RequestedAtUtc { get; init; }
    public DateTimeOffset? DecidedAtUtc { get; init; }
    public required string StatusText { get; init; }
    public required string Status { get; init; }
    public string? ApprovalNote { get; init; }
    public string? LegalName { get; init; }
    public string? EntityType { get; init; }
    public string? TaxOrNationalId { get; init; }
    public string? TaxOffice { get; init; }
    public string? ContactPersonName { get; init; }
    public string? ContactPhone { get; init; }
    public string? PreferredContactMethod { get; init; }
    public string? CountryIso2Code { get; init; }
    public string? ProvinceName { get; init; }
    public string? DistrictName { get; init; }
    public string? PostalCode { get; init; }
    public string? AddressLine { get; init; }
    /// <summary>
    /// Only a stored flag: nothing here copies or clears the Billing fields below when it is true.
    /// </summary>
    public bool BillingSameAsContactAddress { get; init; }
    public string? BillingCountryIso2Code { get; init; }
    public string? BillingProvinceName { get; init; }
    public string? BillingDistrictName { get; init; }
    public string? BillingPostalCode { get; init; }
    public string? BillingAddressLine { get; init; }
    public string? UserFullName { get; init; }
    public string? UserEmail { get; init; }
    public string? UserPhone { get; init; }
    public string? MachineName { get; init; }
    public string? MachineFingerprint { get; init; }
}
