/*
 * A mutable draft of a product category's name, optional code and description.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class ProductCategoryEditRequest
{
    public string Name { get; set; } = string.Empty;

    public string? Code { get; set; }

    public string? Description { get; set; }
}
