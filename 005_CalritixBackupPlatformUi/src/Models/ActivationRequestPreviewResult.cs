/*
 * Immutable result of previewing an activation request, reporting product, key, tenant and
 * location lookups; the location flags, names and RequiresUserOtp default to null or false when
 * omitted.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed record ActivationRequestPreviewResult(
    bool ProductFound,
    string? ProductName,
    bool HasActivationKey,
    bool? ActivationKeyValid,
    Guid? MatchedTenantId,
    string? MatchedTenantTitle,
    bool ExistingTenantMatch,
    string? ValidationError,
    bool? CountryResolved = null,
    string? ResolvedCountryName = null,
    bool? ProvinceResolved = null,
    string? ResolvedProvinceName = null,
    bool? DistrictResolved = null,
    string? ResolvedDistrictName = null,
    bool RequiresUserOtp = false);
