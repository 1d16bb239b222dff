/*
 * Immutable record bundling tenant and subscription IDs, their two activation keys and an email.
 */
using System;

namespace Calritix.Backup.Platform.Ui.Services;

public sealed record SendSubscriptionActivationKeyResult(
    Guid TenantId,
    Guid SubscriptionId,
    string TenantActivationKey,
    string SubscriptionActivationKey,
    string Email);
