namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Coğrafya senkronizasyon özeti.
/// </summary>
public sealed record GeographySyncResult(
    int CountriesAdded,
    int ProvincesAdded,
    int DistrictsAdded,
    int DistrictsSkippedUnknownProvince);
