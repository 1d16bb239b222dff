/*
 * Immutable record pairing a tenant ID with an activation key and a non-null issue time.
 */
using System;

namespace Calritix.Backup.Platform.Ui.Services;

public sealed record TenantActivationKeyRegenerateResult(
    Guid TenantId,
    string ActivationKey,
    DateTimeOffset IssuedAtUtc);
