/*
 * Holds one tenant's subscription to one product: quota and overage overrides, storage server,
 * pricing, dates, agreement acceptance, activation key hash and a status lifecycle. Subscribe
 * checks its input and creates the entity as Active or PendingPayment, and later methods change it
 * in place. Status moves are guarded: PendingPayment becomes Active through ActivateAfterPayment,
 * Active and Paused swap through Pause and Resume, Cancel and Reactivate move to and from
 * Cancelled, Renew returns any non-cancelled status to Active, and MarkExpired must come before
 * MarkDataDeleted. Most other setters replace values with little or no checking.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Payments;
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Storage;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Subscriptions;

public sealed class TenantApplicationSubscription : Entity<TenantApplicationSubscriptionId>
{
    private TenantApplicationSubscription() { }

    /// <summary>
    /// Assigns every value as given, with no checks; validation for new subscriptions is done in
    /// Subscribe.
    /// </summary>
    private TenantApplicationSubscription(
        TenantApplicationSubscriptionId id,
        TenantId tenantId,
        ProductId productId,
        ProductVersionId? productVersionId,
        ProductPriceId? productPriceId,
        long storageQuotaBytes,
        StorageQuotaPolicy? quotaPolicyOverride,
        double? maxOveragePercentageOverride,
        StorageServerId? assignedStorageServerId,
        SubscriptionStatus status,
        DateTimeOffset subscribedAtUtc,
        DateTimeOffset? startDate,
        DateTimeOffset? endDate,
        DateTimeOffset? renewalDate,
        Money? price,
        BillingCycle billingCycle,
        int? userLimit,
        SubscriptionAgreementVersionId? acceptedAgreementVersionId,
        DateTimeOffset? acceptedAgreementAtUtc,
        string? activationKeyHash,
        DateTimeOffset? activationKeyIssuedAtUtc,
        string? purchasedByUserEmail) : base(id)
    {
        TenantId = tenantId;
        ProductId = productId;
        ProductVersionId = productVersionId;
        ProductPriceId = productPriceId;
        StorageQuotaBytes = storageQuotaBytes;
        QuotaPolicyOverride = quotaPolicyOverride;
        MaxOveragePercentageOverride = maxOveragePercentageOverride;
        AssignedStorageServerId = assignedStorageServerId;
        Status = status;
        SubscribedAtUtc = subscribedAtUtc;
        StartDate = startDate;
        EndDate = endDate;
        RenewalDate = renewalDate;
        Price = price;
        BillingCycle = billingCycle;
        UserLimit = userLimit;
        AcceptedAgreementVersionId = acceptedAgreementVersionId;
        AcceptedAgreementAtUtc = acceptedAgreementAtUtc;
        ActivationKeyHash = activationKeyHash;
        ActivationKeyIssuedAtUtc = activationKeyIssuedAtUtc;
        PurchasedByUserEmail = purchasedByUserEmail;
    }

    public TenantId TenantId { get; }
    public ProductId ProductId { get; }
    public ProductVersionId? ProductVersionId { get; private set; }
    public ProductPriceId? ProductPriceId { get; private set; }
    public long StorageQuotaBytes { get; private set; }
    public StorageQuotaPolicy? QuotaPolicyOverride { get; private set; }
    public double? MaxOveragePercentageOverride { get; private set; }
    public StorageServerId? AssignedStorageServerId { get; private set; }
    public SubscriptionStatus Status { get; private set; }
    /// <summary>
    /// SubscribedAtUtc is fixed at creation, while StartDate can later be moved by ChangeDates.
    /// </summary>
    public DateTimeOffset SubscribedAtUtc { get; }
    public DateTimeOffset? StartDate { get; private set; }
    public DateTimeOffset? EndDate { get; private set; }
    public DateTimeOffset? RenewalDate { get; private set; }
    public Money? Price { get; private set; }
    public BillingCycle BillingCycle { get; private set; }
    public int? UserLimit { get; private set; }
    public SubscriptionAgreementVersionId? AcceptedAgreementVersionId { get; private set; }
    public DateTimeOffset? AcceptedAgreementAtUtc { get; private set; }
    public string? ActivationKeyHash { get; private set; }
    public DateTimeOffset? ActivationKeyIssuedAtUtc { get; private set; }
    public string? PurchasedByUserEmail { get; private set; }
    /// <summary>
    /// Set once, by MarkDataDeleted, and not cleared by any method here.
    /// </summary>
    public DateTimeOffset? DataDeletedAtUtc { get; private set; }

    /// <summary>
    /// Aboneliğin kim tarafından durdurulduğu. <c>true</c>: Platform tarafından durduruldu; gerekçe
    /// <see cref="PauseReason"/>'da. <c>false</c>: ya abonelik durdurulmadı ya da acente kendi durdurdu.
    /// </summary>
    public bool PausedByPlatform { get; private set; }

    /// <summary>Platform tarafından durdurmanın gerekçesi — gerekçe verilmeden durdurma reddedilir. Acente kendi
    /// durdurduysa <c>null</c>.</summary>
    public string? PauseReason { get; private set; }

    /// <summary>
    /// Creates a new tenant subscription.
    /// </summary>
    /// <remarks>
    /// Yeni abonelik varsayılan olarak <see cref="SubscriptionStatus.Active"/> doğar; <c>initialStatus</c> yalnızca
    /// <c>Active</c> veya <c>PendingPayment</c> olabilir, başka hiçbir değer verilirse <see cref="DomainException"/> fırlatılır.
    /// </remarks>
    public static TenantApplicationSubscription Subscribe(
        TenantId tenantId,
        ProductId productId,
        ProductVersionId? productVersionId,
        long storageQuotaBytes,
        DateTimeOffset subscribedAtUtc,
        DateTimeOffset? startDate = null,
        DateTimeOffset? endDate = null,
        Money? price = null,
        ProductPriceId? productPriceId = null,
        BillingCycle billingCycle = BillingCycle.OneTime,
        int? userLimit = null,
        StorageServerId? assignedStorageServerId = null,
        SubscriptionStatus initialStatus = SubscriptionStatus.Active,
        SubscriptionAgreementVersionId? acceptedAgreementVersionId = null,
        DateTimeOffset? acceptedAgreementAtUtc = null,
        string? purchasedByUserEmail = null)
    {
        // Only the two entry statuses are accepted, so a subscription cannot start out Paused,
        // Cancelled or Expired.
        if (initialStatus is not (SubscriptionStatus.Active or SubscriptionStatus.PendingPayment))
        {
            throw new DomainException($"Subscription cannot be created with initial status '{initialStatus}'.");
        }

        return new TenantApplicationSubscription(
            TenantApplicationSubscriptionId.New(),
            tenantId,
            productId,
            productVersionId,
            productPriceId,
            Guard.NotNegative(storageQuotaBytes, nameof(storageQuotaBytes)),
            quotaPolicyOverride: null,
            maxOveragePercentageOverride: null,
            assignedStorageServerId,
            initialStatus,
            subscribedAtUtc,
            startDate: startDate ?? subscribedAtUtc,
            endDate,
            renewalDate: null,
            price,
            billingCycle,
            userLimit,
            acceptedAgreementVersionId,
            acceptedAgreementAtUtc,
            activationKeyHash: null,
            activationKeyIssuedAtUtc: null,
            purchasedByUserEmail);
    }

    /// <summary>
    /// Stores the hash of the activation key issued to the tenant.
    /// </summary>
    /// <remarks>
    /// The plaintext key itself is never persisted; only its hash.
    /// </remarks>
    public void IssueActivationKey(string activationKeyHash, DateTimeOffset issuedAtUtc)
    {
        // Calling again replaces the earlier hash and issue time.
        ActivationKeyHash = Guard.NotEmpty(activationKeyHash, nameof(activationKeyHash));
        ActivationKeyIssuedAtUtc = issuedAtUtc;
    }

    public void AcceptAgreement(SubscriptionAgreementVersionId versionId, DateTimeOffset acceptedAtUtc)
    {
        // Overwrites any earlier acceptance; neither the status nor the version's product is
        // checked.
        AcceptedAgreementVersionId = versionId;
        AcceptedAgreementAtUtc = acceptedAtUtc;
    }

    public void ChangeQuota(long storageQuotaBytes)
    {
        // Zero is accepted; with a zero quota StorageQuotaEvaluator treats any used byte as
        // blocked, because the ceiling is also zero.
        StorageQuotaBytes = Guard.NotNegative(storageQuotaBytes, nameof(storageQuotaBytes));
    }

    public void AssignStorageServer(StorageServerId? storageServerId)
    {
        // Passing null removes the assignment.
        AssignedStorageServerId = storageServerId;
    }

    public void OverrideQuotaPolicy(StorageQuotaPolicy? policy)
    {
        // Null clears the override field.
        QuotaPolicyOverride = policy;
    }

    public void OverrideMaxOveragePercentage(double? percentage)
    {
        // Null clears the override and negative values are rejected; zero is allowed and leaves no
        // overage margin above the quota.
        if (percentage.HasValue && percentage.Value < 0)
        {
            throw new DomainException("Max overage percentage cannot be negative.");
        }

        MaxOveragePercentageOverride = percentage;
    }

    public void UpdateProductVersion(ProductVersionId? productVersionId)
    {
        ProductVersionId = productVersionId;
    }

    public void ChangePrice(Money? price, ProductPriceId? productPriceId = null)
    {
        // Both values are replaced together, so changing the price without passing a price id
        // clears ProductPriceId to null.
        Price = price;
        ProductPriceId = productPriceId;
    }

    public void ChangeBillingCycle(BillingCycle billingCycle)
    {
        BillingCycle = billingCycle;
    }

    public void ChangeUserLimit(int? userLimit)
    {
        // Null and zero pass; only negative limits are rejected.
        if (userLimit.HasValue && userLimit.Value < 0)
        {
            throw new DomainException("User limit cannot be negative.");
        }

        UserLimit = userLimit;
    }

    /// <summary>
    /// Moves a <see cref="SubscriptionStatus.PendingPayment"/> subscription to <see cref="SubscriptionStatus.Active"/>.
    /// </summary>
    /// <remarks>
    /// Does NOT verify that any invoice is actually paid — that's the caller's job.
    /// </remarks>
    /// <exception cref="DomainException">Current status is not <c>PendingPayment</c>.</exception>
    public void ActivateAfterPayment()
    {
        // The check runs before the assignment, so a failed call leaves the status unchanged.
        EnsureStatus(SubscriptionStatus.PendingPayment, "activated after payment");
        Status = SubscriptionStatus.Active;
    }

    /// <summary>
    /// Aboneliği duraklatır. <paramref name="byPlatform"/> <c>true</c> ise abonelik
    /// <paramref name="reason"/> verilmeden durdurulamaz — bkz. <see cref="PausedByPlatform"/> / <see cref="PauseReason"/>.
    /// </summary>
    /// <exception cref="DomainException">Mevcut durum <see cref="SubscriptionStatus.Active"/> değil veya
    /// platform tarafından durduruluyorken <paramref name="reason"/> boş.</exception>
    public void Pause(bool byPlatform, string? reason = null)
    {
        EnsureStatus(SubscriptionStatus.Active, "paused");
        // A platform pause needs a non-blank reason; a tenant pause may pass one, but it is
        // discarded below.
        if (byPlatform && string.IsNullOrWhiteSpace(reason))
        {
            throw new DomainException("Platform tarafından durdurulan bir abonelik için gerekçe zorunludur.");
        }

        Status = SubscriptionStatus.Paused;
        PausedByPlatform = byPlatform;
        // The reason is trimmed, e.g. '  overdue  ' is stored as 'overdue'; for a non-platform
        // pause it becomes null.
        PauseReason = byPlatform ? reason!.Trim() : null;
    }

    public void Resume()
    {
        // Only a paused subscription can resume, and the pause origin and reason are cleared so
        // they do not outlive the pause.
        EnsureStatus(SubscriptionStatus.Paused, "resumed");
        Status = SubscriptionStatus.Active;
        PausedByPlatform = false;
        PauseReason = null;
    }

    public void Cancel()
    {
        // Any status other than Cancelled can be cancelled, including PendingPayment, Paused and
        // Expired; the pause origin and reason are left as they are.
        if (Status == SubscriptionStatus.Cancelled)
        {
            throw new DomainException("Subscription is already cancelled.");
        }

        Status = SubscriptionStatus.Cancelled;
    }

    public void Reactivate()
    {
        // Only Cancelled can be reactivated; unlike Renew, this leaves every date unchanged.
        EnsureStatus(SubscriptionStatus.Cancelled, "reactivated");
        Status = SubscriptionStatus.Active;
    }

    public void MarkExpired()
    {
        // Active, PendingPayment and Paused may expire; Expired and Cancelled are rejected.
        if (Status is SubscriptionStatus.Expired or SubscriptionStatus.Cancelled)
        {
            throw new DomainException($"Subscription cannot expire from status '{Status}'.");
        }

        Status = SubscriptionStatus.Expired;
    }

    public void MarkDataDeleted(DateTimeOffset deletedAtUtc)
    {
        // Data deletion is recorded only after expiry and only once; a second call throws instead
        // of moving the timestamp.
        if (Status != SubscriptionStatus.Expired)
        {
            throw new DomainException($"Subscription with status '{Status}' cannot have its data marked as deleted.");
        }

        if (DataDeletedAtUtc is not null)
        {
            throw new DomainException("Subscription data is already marked as deleted.");
        }

        DataDeletedAtUtc = deletedAtUtc;
    }

    public void ChangeDates(DateTimeOffset? startDate, DateTimeOffset? endDate)
    {
        // Equal dates are rejected too; if either date is null, the order check is skipped.
        // RenewalDate is not touched.
        if (startDate.HasValue && endDate.HasValue && endDate.Value <= startDate.Value)
        {
            throw new DomainException("End date must be after start date.");
        }

        StartDate = startDate;
        EndDate = endDate;
    }

    /// <summary>
    /// Moves any non-cancelled status to Active, including Expired and Paused, and replaces both
    /// dates. Like Resume, it clears the pause origin and reason.
    /// </summary>
    public void Renew(DateTimeOffset newEndDate, DateTimeOffset? newRenewalDate)
    {
        // Cancelled is the one excluded status; a cancelled subscription has to go through
        // Reactivate first.
        if (Status == SubscriptionStatus.Cancelled)
        {
            throw new DomainException("Cancelled subscription cannot be renewed.");
        }

        Status = SubscriptionStatus.Active;
        PausedByPlatform = false;
        PauseReason = null;
        // StartDate is kept, and a null newRenewalDate clears RenewalDate rather than keeping the
        // old one.
        EndDate = newEndDate;
        RenewalDate = newRenewalDate;
    }

    /// <summary>
    /// Shared status guard, e.g. Resume on an Active subscription throws "Subscription with status
    /// 'Active' cannot be resumed."
    /// </summary>
    private void EnsureStatus(SubscriptionStatus expected, string actionDescription)
    {
        if (Status != expected)
        {
            throw new DomainException($"Subscription with status '{Status}' cannot be {actionDescription}.");
        }
    }
}
