/*
 * Represents one published text of a product's subscription agreement, plus a flag marking it
 * current. Publish checks the label and text with Guard.NotEmpty, draws a new id and always starts
 * the version as not current. MarkAsCurrent and UnmarkAsCurrent only flip that flag and look at no
 * other version, so whoever calls them keeps a product's versions consistent.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Products;

namespace Calritix.Backup.Platform.Domain.Subscriptions;

public sealed class SubscriptionAgreementVersion : Entity<SubscriptionAgreementVersionId>
{
    private SubscriptionAgreementVersion(
        SubscriptionAgreementVersionId id,
        ProductId productId,
        string versionLabel,
        string text,
        DateTimeOffset publishedAtUtc,
        bool isCurrent) : base(id)
    {
        ProductId = productId;
        VersionLabel = versionLabel;
        Text = text;
        PublishedAtUtc = publishedAtUtc;
        IsCurrent = isCurrent;
    }

    public ProductId ProductId { get; }
    public string VersionLabel { get; }
    public string Text { get; }
    public DateTimeOffset PublishedAtUtc { get; }
    /// <summary>
    /// The only mutable state; label, text, product and publish time are fixed once published.
    /// </summary>
    public bool IsCurrent { get; private set; }

    public static SubscriptionAgreementVersion Publish(
        ProductId productId,
        string versionLabel,
        string text,
        DateTimeOffset publishedAtUtc)
    {
        return new SubscriptionAgreementVersion(
            SubscriptionAgreementVersionId.New(),
            productId,
            Guard.NotEmpty(versionLabel, nameof(versionLabel)),
            Guard.NotEmpty(text, nameof(text)),
            publishedAtUtc,
            isCurrent: false);
    }

    public void MarkAsCurrent() => IsCurrent = true;

    public void UnmarkAsCurrent() => IsCurrent = false;
}
