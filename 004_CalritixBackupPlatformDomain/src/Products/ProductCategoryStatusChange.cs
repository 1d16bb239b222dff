/*
 * Holds one immutable record of a category's active flag switching. It keeps the old and new
 * values, a reason, an optional note, the acting platform user and the time. The constructor is
 * private, so instances come from the internal Create, which ProductCategory.ChangeStatus calls
 * with the category's current and requested status.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Products;

/// <summary>
/// Kategori kullanılabilirlik bayraginin degisiklik kaydı.
/// </summary>
public sealed class ProductCategoryStatusChange : Entity<ProductCategoryStatusChangeId>
{
    private ProductCategoryStatusChange(
        ProductCategoryStatusChangeId id,
        ProductCategoryId categoryId,
        bool previousStatus,
        bool newStatus,
        ProductCategoryStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
        : base(id)
    {
        CategoryId = categoryId;
        PreviousStatus = previousStatus;
        NewStatus = newStatus;
        Reason = reason;
        Note = note;
        ChangedByPlatformUserId = changedByPlatformUserId;
        ChangedAtUtc = changedAtUtc;
    }

    public ProductCategoryId CategoryId { get; }

    public bool PreviousStatus { get; }

    public bool NewStatus { get; }

    public ProductCategoryStatusChangeReason Reason { get; }

    public string? Note { get; }

    public Guid ChangedByPlatformUserId { get; }

    public DateTimeOffset ChangedAtUtc { get; }

    /// <summary>
    /// Create does not compare previousStatus with newStatus; that rule is kept by ChangeStatus
    /// before it calls here.
    /// </summary>
    internal static ProductCategoryStatusChange Create(
        ProductCategoryId categoryId,
        bool previousStatus,
        bool newStatus,
        ProductCategoryStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // A reason of Other needs a note with non-whitespace text. For any other reason a blank
        // note is allowed and stored as null, while a real note is trimmed.
        if (reason == ProductCategoryStatusChangeReason.Other && string.IsNullOrWhiteSpace(note))
            throw new DomainException("Reason 'Other' requires a note.");

        return new ProductCategoryStatusChange(
            ProductCategoryStatusChangeId.New(),
            categoryId,
            previousStatus,
            newStatus,
            reason,
            string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            Guard.NotEmpty(changedByPlatformUserId, nameof(changedByPlatformUserId)),
            changedAtUtc);
    }
}
