/*
 * Immutable summary of one tenant's product subscription: status, storage quota, lifecycle dates,
 * optional storage-server assignment and pricing.
 */
using System;

namespace Calritix.Backup.Platform.Domain.Dtos;

/// <summary>
/// Nullable members may be absent; TenantTitle becomes "-" when callers omit it.
/// </summary>
public sealed record TenantApplicationSubscriptionSummaryDto(
    Guid SubscriptionId,
    Guid TenantId,
    Guid ProductId,
    string ProductName,
    Guid? ProductVersionId,
    string Status,
    long StorageQuotaBytes,
    DateTimeOffset? StartDate,
    DateTimeOffset? EndDate,
    DateTimeOffset? RenewalDate,
    Guid? AssignedStorageServerId,
    string? AssignedStorageServerName,
    decimal? PriceAmount,
    string? PriceCurrency,
    string? BillingCycle,
    int? UserLimit,
    string TenantTitle = "-");
