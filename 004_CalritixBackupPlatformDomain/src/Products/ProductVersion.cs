/*
 * Records a released version of a product with a version number, optional trimmed release notes, a
 * fixed release time and a current flag. Publish creates the version with IsCurrent false, so a
 * separate MarkAsCurrent call is needed to flag it. The flag methods change only this instance and
 * leave other versions of the same product as they are.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Products;

public sealed class ProductVersion : Entity<ProductVersionId>
{
    private ProductVersion(ProductVersionId id, ProductId productId, string versionNumber, string? releaseNotes,
        DateTimeOffset releasedAtUtc, bool isCurrent) : base(id)
    {
        ProductId = productId;
        VersionNumber = versionNumber;
        ReleaseNotes = releaseNotes;
        ReleasedAtUtc = releasedAtUtc;
        IsCurrent = isCurrent;
    }

    public ProductId ProductId { get; }
    public string VersionNumber { get; private set; }
    public string? ReleaseNotes { get; private set; }
    public DateTimeOffset ReleasedAtUtc { get; }
    public bool IsCurrent { get; private set; }

    public static ProductVersion Publish(
        ProductId productId,
        string versionNumber,
        string? releaseNotes,
        DateTimeOffset releasedAtUtc) =>
        new(ProductVersionId.New(), productId, Guard.NotEmpty(versionNumber, nameof(versionNumber)),
            string.IsNullOrWhiteSpace(releaseNotes) ? null : releaseNotes.Trim(), releasedAtUtc, false);

    public void UpdateReleaseNotes(string? releaseNotes) =>
        ReleaseNotes = string.IsNullOrWhiteSpace(releaseNotes) ? null : releaseNotes.Trim();

    public void UpdateVersionNumber(string versionNumber) => VersionNumber = Guard.NotEmpty(versionNumber, nameof(versionNumber));

    public void MarkAsCurrent() => IsCurrent = true;

    public void UnmarkAsCurrent() => IsCurrent = false;
}
