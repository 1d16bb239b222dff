/*
 * A row for a product category grid that carries an active flag, shown as Aktif or Pasif, and the
 * category's product count.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Ürün kategorileri grid'ındeki satır.
/// </summary>
public sealed class ProductCategoryRow
{
    public required string CategoryId { get; init; }

    public required string Name { get; init; }

    public string? Code { get; init; }

    public string? Description { get; init; }

    public bool IsActive { get; init; }

    public int ProductCount { get; init; }

    public string StatusText => this.IsActive ? "Aktif" : "Pasif";
}
