/*
 * Immutable row pairing subscription and tenant IDs with tenant title and product name strings.
 */
using System;

namespace Calritix.Backup.Platform.Ui.Services;

public sealed record StorageServerAssignedTenantRow(
    Guid SubscriptionId,
    Guid TenantId,
    string TenantTitle,
    string ProductName);
