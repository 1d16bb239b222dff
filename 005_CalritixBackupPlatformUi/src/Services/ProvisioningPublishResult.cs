/*
 * Immutable pair of a version number and a publish time that may be null.
 */
using System;

namespace Calritix.Backup.Platform.Ui.Services;

public sealed record ProvisioningPublishResult(int Version, DateTimeOffset? PublishedAtUtc);
