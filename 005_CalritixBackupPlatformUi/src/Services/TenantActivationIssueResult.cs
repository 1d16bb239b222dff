/*
 * Immutable record grouping three identifiers for a tenant, an activation document and a product.
 */
using System;

namespace Calritix.Backup.Platform.Ui.Services;

public sealed record TenantActivationIssueResult(Guid TenantId, Guid ActivationDocumentId, Guid ProductId);
