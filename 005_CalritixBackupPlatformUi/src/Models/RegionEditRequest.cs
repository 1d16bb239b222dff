/*
 * Mutable form data for a region; CountryId always holds a value while ProvinceId may be left
 * unset.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class RegionEditRequest
{
    public string Name { get; set; } = string.Empty;

    public string? Code { get; set; }

    public Guid CountryId { get; set; }

    public Guid? ProvinceId { get; set; }
}
