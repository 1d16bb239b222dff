/*
 * Models a sellable product with a lowercased code, a name, an optional description, a category, a
 * pricing basis, an update feed URL, an optional encrypted signing key and a versioned
 * provisioning file. The constructor is private, so Create is the public way in, and it always
 * starts the product as active. Later changes go through single-purpose setters that tidy input
 * the same way Create does: a blank description becomes null and the feed URL is trimmed.
 * PublishProvisioning replaces the stored file and advances its version counter in one call.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Payments;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Platform.Domain.Products;

public sealed class Product : Entity<ProductId>
{
    private Product(ProductId id, string code, string name, string? description, ProductCategoryId categoryId, bool isActive, PricingBasis pricingBasis, string velopackUpdateFeedUrl)
        : base(id)
    {
        Code = code;
        Name = name;
        Description = description;
        CategoryId = categoryId;
        IsActive = isActive;
        PricingBasis = pricingBasis;
        VelopackUpdateFeedUrl = velopackUpdateFeedUrl;
    }

    public string Code { get; }
    public string Name { get; private set; }
    public string? Description { get; private set; }
    public ProductCategoryId CategoryId { get; private set; }
    public bool IsActive { get; private set; }
    public PricingBasis PricingBasis { get; private set; }

    /// <summary>
    /// Code has no setter, so it is fixed here. It is lowercased, so "Backup-Pro" is stored as
    /// "backup-pro". A whitespace-only description becomes null, and the feed URL is trimmed after
    /// its check.
    /// </summary>
    public static Product Create(string code, string name, string? description, ProductCategoryId categoryId, PricingBasis pricingBasis, string velopackUpdateFeedUrl) =>
        new(ProductId.New(), Guard.NotEmpty(code, nameof(code)).ToLowerInvariant(), Guard.NotEmpty(name,
                nameof(name)),
            string.IsNullOrWhiteSpace(description) ? null : description.Trim(), categoryId,
            true, pricingBasis, Guard.NotEmpty(velopackUpdateFeedUrl, nameof(velopackUpdateFeedUrl)).Trim());

    public void Rename(string name) => Name = Guard.NotEmpty(name, nameof(name));

    public void UpdateDescription(string? description) =>
        Description = string.IsNullOrWhiteSpace(description) ? null : description.Trim();

    public void ChangeCategory(ProductCategoryId categoryId) => CategoryId = categoryId;

    public void ChangePricingBasis(PricingBasis pricingBasis) => PricingBasis = pricingBasis;

    public string VelopackUpdateFeedUrl { get; private set; }

    /// <summary>
    /// Paketin kendi feed URL'sini degistirir; bosluklar kirpilir.
    /// </summary>
    public void SetVelopackUpdateFeedUrl(string velopackUpdateFeedUrl) =>
        VelopackUpdateFeedUrl = Guard.NotEmpty(velopackUpdateFeedUrl, nameof(velopackUpdateFeedUrl)).Trim();

    public void Activate() => IsActive = true;

    public void Deactivate() => IsActive = false;

    /// <summary>
    /// Bu paketin imza anahtarinin sifrelenmis private key kismi. NULL olabilir.
    /// </summary>
    public string? SigningPrivateKeyEncrypted { get; private set; }

    /// <summary>
    /// Only the encrypted form is held, stored as passed after Guard.NotEmpty. No method here sets
    /// it back to null.
    /// </summary>
    public void SetSigningKey(string encryptedPrivateKey) =>
        SigningPrivateKeyEncrypted = Guard.NotEmpty(encryptedPrivateKey, nameof(encryptedPrivateKey));

    /// <summary>
    /// Sifreli provisioning dosyasi icerigi. Null ise henuz yayinlanmamistir.
    /// </summary>
    public string? ProvisioningEncFileContent { get; private set; }

    /// <summary>
    /// Monoton artan surum numarasi; her yayinlamada +1 artar.
    /// </summary>
    public int ProvisioningFileVersion { get; private set; }

    /// <summary>
    /// En son dosyanin yayinlandigi tarih.
    /// </summary>
    public DateTimeOffset? ProvisioningPublishedAtUtc { get; private set; }

    /// <summary>
    /// ProvisioningFileVersion starts at the int default of 0, so the first publish sets it to 1
    /// and the third to 3. The content check runs first, so if Guard.NotEmpty throws, the counter
    /// and timestamp stay as they were.
    /// </summary>
    public void PublishProvisioning(string encFileContent, DateTimeOffset publishedAtUtc)
    {
        ProvisioningEncFileContent = Guard.NotEmpty(encFileContent, nameof(encFileContent));
        ProvisioningFileVersion++;
        ProvisioningPublishedAtUtc = publishedAtUtc;
    }
}
