/*
 * Models a product category with a required name, an optional trimmed code and description, and an
 * active flag that starts true. The flag changes through ChangeStatus, which rejects a no-op
 * transition. ChangeStatus builds a ProductCategoryStatusChange describing the switch and hands it
 * back to the caller; the category itself keeps no reference to it.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Products;

public sealed class ProductCategory : Entity<ProductCategoryId>
{
    private ProductCategory(ProductCategoryId id, string name, string? code, string? description, bool isActive)
        : base(id)
    {
        Name = name;
        Code = code;
        Description = description;
        IsActive = isActive;
    }

    public string Name { get; private set; }
    public string? Code { get; private set; }
    public string? Description { get; private set; }
    public bool IsActive { get; private set; }

    public static ProductCategory Create(string name, string? code, string? description) =>
        new(ProductCategoryId.New(), Guard.NotEmpty(name, nameof(name)),
            string.IsNullOrWhiteSpace(code) ? null : code.Trim(),
            string.IsNullOrWhiteSpace(description) ? null : description.Trim(),
            true);

    public void Rename(string name) => Name = Guard.NotEmpty(name, nameof(name));

    public void SetCode(string? code) => Code = string.IsNullOrWhiteSpace(code) ? null : code.Trim();

    public void UpdateDescription(string? description) =>
        Description = string.IsNullOrWhiteSpace(description) ? null : description.Trim();

    /// <summary>
    /// Bir kategorinin kullanilabilir olup olmadigini değiştirir.
    /// <para>
    /// Aynı durum tekrar uygulanirsa degisiklik reddedilir.
    /// </para>
    /// <para>
    /// <paramref name="reason"/> <see cref="ProductCategoryStatusChangeReason.Other"/>
    /// ise <paramref name="note"/> zorunludur; aksi halde
    /// <see cref="DomainException"/> fırlatilir.
    /// </para>
    /// <para>
    /// Sonuc bir <see cref="ProductCategoryStatusChange"/> nesnesi olarak dondurulur.
    /// </para>
    /// </summary>
    public ProductCategoryStatusChange ChangeStatus(
        bool isActive,
        ProductCategoryStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // These two checks reject a request that matches the current state, so only true-to-false
        // or false-to-true reaches the record creation.
        if (IsActive && isActive) throw new DomainException("ProductCategory is already active.");
        if (!IsActive && !isActive) throw new DomainException("ProductCategory is already inactive.");

        var change = ProductCategoryStatusChange.Create(
            Id,
            previousStatus: IsActive,
            newStatus: isActive,
            reason,
            note,
            changedByPlatformUserId,
            changedAtUtc);

        // The flag is set only after the record is built. If Create throws, for example for reason
        // Other with a blank note, the category keeps its old status.
        IsActive = isActive;
        return change;
    }
}
