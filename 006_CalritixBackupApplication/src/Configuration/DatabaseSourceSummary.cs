/*
 * Read-only summary of a database source: identity, enabled state, provider, one server string and
 * the database names.
 */
using System.Collections.Generic;
using Calritix.Backup.Shared.Databases;

namespace Calritix.Backup.Application.Configuration;

public sealed record DatabaseSourceSummary(
    string Id,
    string Name,
    bool IsEnabled,
    DatabaseProviderKind Provider,
    string Server,
    IReadOnlyList<string> DatabaseNames);
