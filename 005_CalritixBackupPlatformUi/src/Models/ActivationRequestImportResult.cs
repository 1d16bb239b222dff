/*
 * Immutable result of an activation request import, read from or written to JSON under the fixed
 * camelCase names given by its attributes.
 */
using System;
using System.Text.Json.Serialization;

namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// TenantId and ActivationDocumentId may be null, and the two flags default to false when the
/// constructor is called without them.
/// </summary>
public sealed record ActivationRequestImportResult(
    [property: JsonPropertyName("requestId")] Guid RequestId,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("tenantId")] Guid? TenantId,
    [property: JsonPropertyName("activationDocumentId")] Guid? ActivationDocumentId,
    [property: JsonPropertyName("requiresUserOtp")] bool RequiresUserOtp = false,
    [property: JsonPropertyName("requiresSubscriptionSelection")] bool RequiresSubscriptionSelection = false);
