/*
 * Editable country fields; only the ISO3 code may be null.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CountryEditRequest
{
    public string? Iso3Code { get; set; }
    public string Iso2Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
