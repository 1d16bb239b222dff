/*
 * Declares the contract for a three-level geography tree of countries, their provinces and the
 * provinces' districts, plus a bulk sync. Each level has the same shape: a list that can be
 * limited to active rows, create and update calls that take an edit request and return the
 * resulting row, a status toggle and a delete. Provinces and districts are reached through their
 * parent's id on list and create, and through their own id after that. Every call that changes
 * data takes the id of the platform user making the change, and the read calls do not.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface ICountryDirectoryService
{
    /// <summary>
    /// onlyActive defaults to false, so a caller that wants only active countries must pass true.
    /// </summary>
    Task<IReadOnlyList<CountryRow>> ListAsync(bool onlyActive = false, CancellationToken cancellationToken = default);

    Task<CountryRow> CreateAsync(CountryEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<CountryRow> UpdateAsync(Guid countryId, CountryEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task ChangeStatusAsync(Guid countryId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid countryId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Provinces are listed per country, so a caller needs the parent country's id before it can
    /// show or create provinces.
    /// </summary>
    Task<IReadOnlyList<ProvinceRow>> ListProvincesAsync(Guid countryId, bool onlyActive = false, CancellationToken cancellationToken = default);

    Task<ProvinceRow> CreateProvinceAsync(Guid countryId, ProvinceEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<ProvinceRow> UpdateProvinceAsync(Guid provinceId, ProvinceEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task ChangeProvinceStatusAsync(Guid provinceId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task DeleteProvinceAsync(Guid provinceId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<DistrictRow>> ListDistrictsAsync(Guid provinceId, bool onlyActive = false, CancellationToken cancellationToken = default);

    Task<DistrictRow> CreateDistrictAsync(Guid provinceId, DistrictEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<DistrictRow> UpdateDistrictAsync(Guid districtId, DistrictEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task ChangeDistrictStatusAsync(Guid districtId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task DeleteDistrictAsync(Guid districtId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// SyncGeographyAsync takes no country or province scope, only the acting user's id, and
    /// reports its outcome through a GeographySyncResult instead of rows.
    /// </summary>
    Task<GeographySyncResult> SyncGeographyAsync(Guid changedByPlatformUserId, CancellationToken cancellationToken = default);
}
