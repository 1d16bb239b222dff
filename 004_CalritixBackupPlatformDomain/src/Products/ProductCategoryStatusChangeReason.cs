using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Products;

/// <summary>
/// Reasons for a product category status change
/// </summary>
public enum ProductCategoryStatusChangeReason
{
    /// <summary>
    /// Category (product line) discontinued by vendor
    /// </summary>
    [Display(Name = "Kategori Kaldırıldı")]
    Discontinued,

    /// <summary>
    /// Merged with another category by vendor
    /// </summary>
    [Display(Name = "Başka Kategoriyle Birleştirildi")]
    Merged,

    /// <summary>
    /// Category restructured (e.g., pricing model change required new SKU structure)
    /// </summary>
    [Display(Name = "Yeniden Yapılandırma")]
    Restructured,

    /// <summary>
    /// Other
    /// </summary>
    [Display(Name = "Diğer")]
    Other,

    /// <summary>
    /// Reactivated
    /// </summary>
    [Display(Name = "Yeniden Aktifleştirme")]
    Reactivated
}
