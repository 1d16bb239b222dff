/*
 * Models a platform-wide maintenance window through its life: Schedule creates it, Reschedule
 * edits it, MarkNotificationSent records when it was announced, and Cancel closes it. The caller
 * computes the earliest allowed time from its own clock plus the notice period and passes it in,
 * so the entity holds no clock or notice setting. Once a notification time is set, Reschedule
 * rejects every edit, and only Cancel still changes the plan. Cancellation blocks both editing and
 * notification.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Maintenance;

/// <summary>
/// Operatörün planladığı bir platform geneli bakım penceresi (SP06): planlama,
/// bilgilendirme bildirimi ve iptal.
/// </summary>
public sealed class PlatformMaintenancePlan : Entity<PlatformMaintenancePlanId>
{
    /// <summary>
    /// A new plan starts uncancelled, with the cancellation and notification fields left null.
    /// </summary>
    private PlatformMaintenancePlan(
        PlatformMaintenancePlanId id,
        string title,
        string? description,
        DateTimeOffset scheduledAtUtc,
        Guid createdByPlatformUserId,
        DateTimeOffset createdAtUtc)
        : base(id)
    {
        Title = title;
        Description = description;
        ScheduledAtUtc = scheduledAtUtc;
        CreatedByPlatformUserId = createdByPlatformUserId;
        CreatedAtUtc = createdAtUtc;
        IsCancelled = false;
    }

    public string Title { get; private set; }
    public string? Description { get; private set; }
    public DateTimeOffset ScheduledAtUtc { get; private set; }
    public Guid CreatedByPlatformUserId { get; }
    public DateTimeOffset CreatedAtUtc { get; }
    public bool IsCancelled { get; private set; }
    public DateTimeOffset? CancelledAtUtc { get; private set; }
    public Guid? CancelledByPlatformUserId { get; private set; }
    public DateTimeOffset? NotificationSentAtUtc { get; private set; }

    /// <summary>
    /// Yeni bir bakım planı oluşturur. Planlanan zaman <paramref name="minimumAllowedAtUtc"/>
    /// (çağıranın şimdiki UTC + bildirim süresi) öncesindeyse reddedilir.
    /// </summary>
    public static PlatformMaintenancePlan Schedule(
        string title,
        string? description,
        DateTimeOffset scheduledAtUtc,
        DateTimeOffset minimumAllowedAtUtc,
        Guid createdByPlatformUserId,
        DateTimeOffset nowUtc)
    {
        // The comparison is strict, so a time equal to the minimum is accepted. Example: now 10:00
        // with 24 hours of notice gives a minimum of 10:00 the next day; 09:59 the next day throws
        // and 10:00 passes.
        if (scheduledAtUtc < minimumAllowedAtUtc)
        {
            throw new DomainException(
                $"Planlanan bakım tarihi en az {minimumAllowedAtUtc:g} tarihinden sonra olmalıdır (bildirim süresi kuralı).");
        }

        // A blank description becomes null, and any other description is trimmed. The caller's
        // nowUtc becomes CreatedAtUtc.
        return new PlatformMaintenancePlan(
            PlatformMaintenancePlanId.New(),
            Guard.NotEmpty(title, nameof(title)),
            string.IsNullOrWhiteSpace(description) ? null : description.Trim(),
            scheduledAtUtc,
            Guard.NotEmpty(createdByPlatformUserId, nameof(createdByPlatformUserId)),
            nowUtc);
    }

    /// <summary>
    /// İptal edilmemiş ve bildirimi henüz gönderilmemiş bir planın başlığını/açıklamasını/zamanını
    /// günceller. <paramref name="minimumAllowedAtUtc"/> kuralı <see cref="Schedule"/> ile aynıdır.
    /// </summary>
    public void Reschedule(string title, string? description, DateTimeOffset scheduledAtUtc, DateTimeOffset minimumAllowedAtUtc)
    {
        // Cancellation is checked before notification, so a plan that is both cancelled and
        // notified reports the cancellation message.
        if (IsCancelled)
        {
            throw new DomainException("İptal edilmiş bir bakım planı düzenlenemez.");
        }

        if (NotificationSentAtUtc.HasValue)
        {
            throw new DomainException("Bildirimi zaten gönderilmiş bir bakım planı düzenlenemez - sadece iptal edilebilir.");
        }

        if (scheduledAtUtc < minimumAllowedAtUtc)
        {
            throw new DomainException(
                $"Planlanan bakım tarihi en az {minimumAllowedAtUtc:g} tarihinden sonra olmalıdır (bildirim süresi kuralı).");
        }

        // Every rule is checked before the first assignment, and the title is validated first
        // among them, so a blank title leaves the whole plan unchanged.
        Title = Guard.NotEmpty(title, nameof(title));
        Description = string.IsNullOrWhiteSpace(description) ? null : description.Trim();
        ScheduledAtUtc = scheduledAtUtc;
    }

    public void Cancel(Guid cancelledByPlatformUserId, DateTimeOffset cancelledAtUtc)
    {
        // Cancel has no notification check, so a notified plan can still be cancelled. A second
        // call throws and keeps the first canceller and time.
        if (IsCancelled)
        {
            throw new DomainException("Bu bakım planı zaten iptal edilmiş.");
        }

        // The user id is validated before IsCancelled is set, so an empty id leaves the plan
        // uncancelled.
        CancelledByPlatformUserId = Guard.NotEmpty(cancelledByPlatformUserId, nameof(cancelledByPlatformUserId));
        IsCancelled = true;
        CancelledAtUtc = cancelledAtUtc;
    }

    public void MarkNotificationSent(DateTimeOffset sentAtUtc)
    {
        if (IsCancelled)
        {
            throw new DomainException("İptal edilmiş bir bakım planı için bildirim gönderilemez.");
        }

        // The null-coalescing assignment keeps the first send time. Later calls neither throw nor
        // move it.
        NotificationSentAtUtc ??= sentAtUtc;
    }
}

/// <summary>
/// Wraps a Guid. New draws a random Guid, and ToString prints its text.
/// </summary>
public readonly record struct PlatformMaintenancePlanId(Guid Value)
{
    public static PlatformMaintenancePlanId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}
