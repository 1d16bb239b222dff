namespace Calritix.Backup.Platform.Domain.Abstractions;

/// <summary>
/// Result of importing the built-in geography seed data: the number of countries, provinces and districts added,
/// and the number of districts skipped because their province was unknown.
/// </summary>
public sealed record GeographyImportResult(
    int CountriesAdded,
    int ProvincesAdded,
    int DistrictsAdded,
    int DistrictsSkippedUnknownProvince);
