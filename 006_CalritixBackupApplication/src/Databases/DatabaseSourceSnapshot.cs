/*
 * Pairs a source id with the database names its server reported.
 */
using System.Collections.Generic;

namespace Calritix.Backup.Application.Databases;

public sealed record DatabaseSourceSnapshot(string SourceId, IReadOnlyList<string> ServerDatabaseNames);
