/*
 * Mutable form data for creating or editing a province; Code is optional.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class ProvinceEditRequest
{
    public string Name { get; set; } = string.Empty;

    public string? Code { get; set; }
}
