namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Aktif ürün kategorileri listesi (ComboBox için).
/// </summary>
public sealed record ProductCategoryOption(Guid CategoryId, string Name)
{
    /// <summary>
    /// Replaces the record's generated ToString so only Name is shown.
    /// </summary>
    public override string ToString() => Name;
}
