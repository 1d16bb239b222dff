/*
 * Editable district data, holding only a name that starts empty.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class DistrictEditRequest
{
    public string Name { get; set; } = string.Empty;
}
