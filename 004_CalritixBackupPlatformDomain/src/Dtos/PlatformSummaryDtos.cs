/*
 * Immutable records carrying flat, read-only summaries of activation requests, platform users and
 * products, with status, roles and version held as plain strings and the last sign-in time
 * nullable.
 */
using System;
using System.Collections.Generic;

namespace Calritix.Backup.Platform.Domain.Dtos;

public sealed record ActivationRequestSummaryDto(
    Guid RequestId,
    string ProductName,
    string CompanyName,
    string Status,
    DateTimeOffset RequestedAtUtc);

public sealed record PlatformUserSummaryDto(
    Guid PlatformUserId,
    string EmailAddress,
    string DisplayName,
    IReadOnlyList<string> Roles,
    bool IsActive,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? LastSignInAtUtc);

public sealed record ProductSummaryDto(
    Guid ProductId,
    string Code,
    string Name,
    string CategoryName,
    bool IsActive,
    string CurrentVersionNumber);
