/*
 * Declares the contract for the product catalogue and the data attached to each product:
 * categories, released versions, dated prices and subscription agreement versions. Product updates
 * also require an expectedVersion value from the caller. Product versions and agreement versions
 * follow a publish-then-select pattern, where an entry can be marked current when it is published
 * or later. Calls on these child records take the product id together with the child's id.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IProductDirectoryService
{
    Task<IReadOnlyList<ProductRow>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// There are two category reads: ListCategoriesAsync returns ProductCategoryOption items, while
    /// ListCategoriesForAdminAsync returns full ProductCategoryRow records.
    /// </summary>
    Task<IReadOnlyList<ProductCategoryOption>> ListCategoriesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// CreateCategoryAsync needs only a name and returns an option, whereas CreateCategoryFullAsync
    /// takes a full edit request and returns the admin row.
    /// </summary>
    Task<ProductCategoryOption> CreateCategoryAsync(string name, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ProductCategoryRow>> ListCategoriesForAdminAsync(CancellationToken cancellationToken = default);

    Task<ProductCategoryRow> CreateCategoryFullAsync(ProductCategoryEditRequest request, CancellationToken cancellationToken = default);

    Task<ProductCategoryRow> UpdateCategoryAsync(Guid categoryId, ProductCategoryEditRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// A category status change carries a reason and a note as well as the acting user, which a
    /// product status change does not.
    /// </summary>
    Task ChangeCategoryStatusAsync(Guid categoryId, bool isActive, string reason, string note, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task DeleteCategoryAsync(Guid categoryId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<ProductRow> CreateAsync(
        ProductEditRequest request,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// expectedVersion is a uint passed in with the request, so the caller has to keep the version
    /// from the row it loaded.
    /// </summary>
    Task<ProductRow> UpdateAsync(
        Guid productId,
        ProductEditRequest request,
        uint expectedVersion,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task ChangeStatusAsync(Guid productId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid productId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ProductVersionRow>> ListVersionsAsync(
        Guid productId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// PublishVersionAsync takes no acting user id, unlike SetCurrentVersionAsync,
    /// UpdateVersionAsync and DeleteVersionAsync. markAsCurrent lets a new version become current
    /// in the same call instead of a follow-up SetCurrentVersionAsync.
    /// </summary>
    Task<ProductVersionRow> PublishVersionAsync(
        Guid productId,
        string versionNumber,
        string? releaseNotes,
        bool markAsCurrent,
        CancellationToken cancellationToken = default);

    Task<ProductVersionRow> SetCurrentVersionAsync(
        Guid productId,
        Guid versionId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task DeleteVersionAsync(
        Guid productId,
        Guid versionId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task<ProductVersionRow> UpdateVersionAsync(
        Guid productId,
        Guid versionId,
        string versionNumber,
        string? releaseNotes,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ProductPriceRow>> ListPricesAsync(
        Guid productId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Only amount, currency, effectiveFromUtc and the acting user are required.
    /// storageGigabytesBaseline and billingCycle default to null, vatRatePercent to 20 and
    /// isVatIncluded to false. For example, a call that passes an amount of 100 and omits the VAT
    /// arguments sends a 20 percent rate with isVatIncluded false.
    /// </summary>
    Task<ProductPriceRow> CreatePriceAsync(
        Guid productId,
        decimal amount,
        string currency,
        DateTimeOffset effectiveFromUtc,
        Guid changedByPlatformUserId,
        int? storageGigabytesBaseline = null,
        string? billingCycle = null,
        decimal vatRatePercent = 20m,
        bool isVatIncluded = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Uses the same defaults as CreatePriceAsync, so an update that omits the VAT arguments passes
    /// 20 and false, not the price's current values.
    /// </summary>
    Task<ProductPriceRow> UpdatePriceAsync(
        Guid productId,
        Guid priceId,
        decimal amount,
        string currency,
        DateTimeOffset effectiveFromUtc,
        Guid changedByPlatformUserId,
        int? storageGigabytesBaseline = null,
        string? billingCycle = null,
        decimal vatRatePercent = 20m,
        bool isVatIncluded = false,
        CancellationToken cancellationToken = default);

    Task DeletePriceAsync(
        Guid productId,
        Guid priceId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// ClosePriceAsync returns the affected price row, while DeletePriceAsync returns nothing.
    /// </summary>
    Task<ProductPriceRow> ClosePriceAsync(
        Guid productId,
        Guid priceId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<SubscriptionAgreementVersionRow>> ListAgreementVersionsAsync(
        Guid productId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Publishing an agreement version takes a label and the full text with no acting user id, and
    /// markAsCurrent can make it current at once.
    /// </summary>
    Task<SubscriptionAgreementVersionRow> PublishAgreementVersionAsync(
        Guid productId,
        string versionLabel,
        string text,
        bool markAsCurrent,
        CancellationToken cancellationToken = default);

    Task<SubscriptionAgreementVersionRow> SetCurrentAgreementVersionAsync(
        Guid productId,
        Guid versionId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task DeleteAgreementVersionAsync(
        Guid productId,
        Guid versionId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);
}
