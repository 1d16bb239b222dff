/*
 * Immutable payload describing an offline activation request, serialized with System.Text.Json
 * under the explicit camelCase names set on each property. It covers company and contact details,
 * an optional user and machine identity, legal and tax data, a contact address, a separate billing
 * address and an optional subscription reference. Because the wire names come from the attributes,
 * renaming a C# property leaves the JSON shape unchanged.
 */
using System;
using System.Text.Json.Serialization;

namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Only ProductCode, CompanyName and ContactEmail must be supplied, and every later parameter has a
/// default of null or false. Callers may therefore pass just the first three and name any optional
/// fields they need. New optional parameters can be added at the end without breaking existing
/// calls, but reordering the parameters would shift positional arguments. Setting
/// BillingSameAsContactAddress does not copy or clear the billing fields, which stay whatever the
/// caller passed.
/// </summary>
public sealed record ActivationRequestOfflineSubmission(
    [property: JsonPropertyName("productCode")] string ProductCode,
    [property: JsonPropertyName("companyName")] string CompanyName,
    [property: JsonPropertyName("contactEmail")] string ContactEmail,
    [property: JsonPropertyName("activationKey")] string? ActivationKey = null,
    [property: JsonPropertyName("userFullName")] string? UserFullName = null,
    [property: JsonPropertyName("userEmail")] string? UserEmail = null,
    [property: JsonPropertyName("userPhone")] string? UserPhone = null,
    [property: JsonPropertyName("machineName")] string? MachineName = null,
    [property: JsonPropertyName("machineFingerprint")] string? MachineFingerprint = null,
    [property: JsonPropertyName("legalName")] string? LegalName = null,
    [property: JsonPropertyName("entityType")] string? EntityType = null,
    [property: JsonPropertyName("taxOrNationalId")] string? TaxOrNationalId = null,
    [property: JsonPropertyName("taxOffice")] string? TaxOffice = null,
    [property: JsonPropertyName("contactPersonName")] string? ContactPersonName = null,
    [property: JsonPropertyName("contactPhone")] string? ContactPhone = null,
    [property: JsonPropertyName("preferredContactMethod")] string? PreferredContactMethod = null,
    [property: JsonPropertyName("countryIso2Code")] string? CountryIso2Code = null,
    [property: JsonPropertyName("provinceName")] string? ProvinceName = null,
    [property: JsonPropertyName("districtName")] string? DistrictName = null,
    [property: JsonPropertyName("postalCode")] string? PostalCode = null,
    [property: JsonPropertyName("addressLine")] string? AddressLine = null,
    [property: JsonPropertyName("billingSameAsContactAddress")] bool BillingSameAsContactAddress = false,
    [property: JsonPropertyName("billingCountryIso2Code")] string? BillingCountryIso2Code = null,
    [property: JsonPropertyName("billingProvinceName")] string? BillingProvinceName = null,
    [property: JsonPropertyName("billingDistrictName")] string? BillingDistrictName = null,
    [property: JsonPropertyName("billingPostalCode")] string? BillingPostalCode = null,
    [property: JsonPropertyName("billingAddressLine")] string? BillingAddressLine = null,
    [property: JsonPropertyName("subscriptionId")] Guid? SubscriptionId = null,
    [property: JsonPropertyName("subscriptionKey")] string? SubscriptionKey = null);
