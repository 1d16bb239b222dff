/*
 * Tests for operational domain objects: maintenance plans, notification history, platform-wide
 * settings and audit log entries. Each test checks how text input is normalized, which order of
 * state changes is allowed, and that a refused call throws DomainException while keeping the
 * object's earlier values. PlatformSettings is covered through CreateDefault, SetDefaultsIfEmpty
 * and one long Update, whose blank or out-of-range values fall back to defaults.
 */
using Calritix.Backup.Platform.Domain.Audit;
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Currencies;
using Calritix.Backup.Platform.Domain.Geography;
using Calritix.Backup.Platform.Domain.Maintenance;
using Calritix.Backup.Platform.Domain.Notifications;
using Calritix.Backup.Platform.Domain.Settings;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Tests.PlatformDomain;

public sealed class OperationsTests
{
    private static readonly DateTimeOffset T0 = new(2025, 1, 10, 9, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// This is the cancelling platform user; only its being non-empty matters, since Guid.Empty is
    /// refused.
    /// </summary>
    private static readonly Guid Operator = Guid.Parse("6f1c1f1e-0000-4000-8000-000000000004");

    [Fact]
    public void PlatformMaintenancePlan_schedules_notifies_once_and_cancels()
    {
        // The title is trimmed and a blank description becomes null. The fourth argument is the
        // earliest allowed time, and it equals the scheduled time here, which is accepted.
        var plan = PlatformMaintenancePlan.Schedule(" Bakım ", " ", T0.AddDays(3), T0.AddDays(3), Operator, T0);
        Assert.Equal(("Bakım", (string?)null, T0, false), (plan.Title, plan.Description, plan.CreatedAtUtc, plan.IsCancelled));

        // Reschedule takes the new time and its own earliest allowed time. Day five is after day
        // three, so the call is accepted and the description is trimmed.
        plan.Reschedule("Disk bakımı", " gece ", T0.AddDays(5), T0.AddDays(3));
        Assert.Equal(("Disk bakımı", "gece", T0.AddDays(5)), (plan.Title, plan.Description, plan.ScheduledAtUtc));

        // The second call keeps the first send time: the assertion below still expects day one.
        plan.MarkNotificationSent(T0.AddDays(1));
        plan.MarkNotificationSent(T0.AddDays(2));
        // Cancel records the operator and the time and keeps the notification time.
        plan.Cancel(Operator, T0.AddDays(4));
        Assert.Equal((true, Operator, T0.AddDays(4), T0.AddDays(1)),
            (plan.IsCancelled, plan.CancelledByPlatformUserId!.Value, plan.CancelledAtUtc!.Value, plan.NotificationSentAtUtc!.Value));
    }

    [Fact]
    public void PlatformMaintenancePlan_refused_steps_throw_and_keep_the_plan()
    {
        // One tick before the earliest allowed time is refused, so that bound is inclusive.
        Assert.Throws<DomainException>(() => PlatformMaintenancePlan.Schedule("Bakım", null, T0.AddDays(3).AddTicks(-1), T0.AddDays(3), Operator, T0));

        var plan = PlatformMaintenancePlan.Schedule("Bakım", null, T0.AddDays(3), T0.AddDays(3), Operator, T0);
        // Rescheduling before its earliest allowed time is refused, and so is cancelling with an
        // empty user id. Title, time and cancel state stay as scheduled.
        Assert.Throws<DomainException>(() => plan.Reschedule("Yeni", null, T0.AddDays(1), T0.AddDays(2)));
        Assert.Throws<DomainException>(() => plan.Cancel(Guid.Empty, T0));
        Assert.Equal(("Bakım", T0.AddDays(3), false), (plan.Title, plan.ScheduledAtUtc, plan.IsCancelled));
        Assert.Null(plan.CancelledAtUtc);

        plan.MarkNotificationSent(T0);
        // Once a notification has been sent, rescheduling is refused even to a valid later time.
        Assert.Throws<DomainException>(() => plan.Reschedule("Yeni", null, T0.AddDays(9), T0.AddDays(3)));
        plan.Cancel(Operator, T0.AddDays(1));
        // A cancelled plan refuses a second cancellation and refuses being marked as notified, and
        // the first cancellation's user and time remain.
        Assert.Throws<DomainException>(() => plan.Cancel(Guid.NewGuid(), T0.AddDays(2)));
        Assert.Throws<DomainException>(() => plan.MarkNotificationSent(T0.AddDays(2)));
        Assert.Equal(("Bakım", Operator, T0.AddDays(1)), (plan.Title, plan.CancelledByPlatformUserId!.Value, plan.CancelledAtUtc!.Value));
    }

    [Fact]
    public void NotificationHistoryEntry_records_sent_and_marks_failed_with_a_reason()
    {
        // A whitespace-only event key is refused, while the tenant and the third argument may be
        // null.
        Assert.Throws<DomainException>(() => NotificationHistoryEntry.Record(null, NotificationChannel.Sms, null, " ", T0));

        // The event key is trimmed, and a new entry starts as Sent.
        var entry = NotificationHistoryEntry.Record(TenantId.New(), NotificationChannel.Email, null, " activation.approved ", T0);
        Assert.Equal(("activation.approved", NotificationDeliveryStatus.Sent), (entry.EventKey, entry.Status));

        // A blank failure reason is refused and status and reason stay unchanged; a valid reason
        // is trimmed.
        Assert.Throws<DomainException>(() => entry.MarkFailed("  "));
        Assert.Equal((NotificationDeliveryStatus.Sent, (string?)null), (entry.Status, entry.FailureReason));

        entry.MarkFailed(" smtp 550 ");
        Assert.Equal((NotificationDeliveryStatus.Failed, "smtp 550"), (entry.Status, entry.FailureReason));
    }

    [Fact]
    public void PlatformSettings_CreateDefault_sets_the_baseline()
    {
        // These are the baseline values, and several of them come back below as Update's fallbacks
        // for blank or out-of-range input.
        var settings = PlatformSettings.CreateDefault();
        Assert.Equal((StorageQuotaPolicy.Warn, 0.1, UserLimitPolicy.Warn, KillSwitchPolicy.FailOpen, TwoFactorMethod.OtpEmail),
            (settings.DefaultStorageQuotaPolicy, settings.DefaultMaxOveragePercentage, settings.DefaultUserLimitPolicy, settings.KillSwitchPolicy, settings.TwoFactorMethod));
        Assert.Equal((107374182400L, "7,1", 587, true, false), (settings.DefaultSubscriptionStorageQuotaBytes,
            settings.SubscriptionExpiryReminderDaysCsv, settings.OtpSmtpPort, settings.EnableTcmbExchangeRateSync, settings.SmsNotificationsEnabled));
        Assert.Equal((24, 3, 7, 30), (settings.StorageUsageReconciliationIntervalHours, settings.MaintenanceNotificationLeadDays,
            settings.QuotaWarningReminderIntervalDays, settings.BackupRetentionHoldDays));
        Assert.Equal(SubscriptionDataDeletionMode.RequiresAdminApproval, settings.SubscriptionDataDeletionMode);
        Assert.Null(settings.DefaultCountryId);

        var country = CountryId.New();
        var currency = CurrencyId.New();
        // The first call fills both ids. The second overwrites neither the country nor the
        // currency, even though it passes null for the currency.
        settings.SetDefaultsIfEmpty(country, currency);
        settings.SetDefaultsIfEmpty(CountryId.New(), null);
        Assert.Equal((country, currency), (settings.DefaultCountryId!.Value, settings.DefaultCurrencyId!.Value));
    }

    [Fact]
    public void PlatformSettings_Update_stores_values_and_falls_back_for_blank_or_out_of_range_ones()
    {
        var settings = PlatformSettings.CreateDefault();
        // Zero is kept for the maintenance lead days and the retention hold days, so zero is in
        // range there. The URLs are trimmed and SmsProviderName ends up empty.
        Update(settings, csv: "14,3", port: 465, hours: 6, lead: 0, quotaDays: 2, hold: 0, url: " https://feed.local ");
        Assert.Equal((StorageQuotaPolicy.Block, "14,3", 465, 6, 0, 2, 0), (settings.DefaultStorageQuotaPolicy,
            settings.PaymentDueReminderDaysCsv, settings.OtpSmtpPort, settings.StorageUsageReconciliationIntervalHours,
            settings.MaintenanceNotificationLeadDays, settings.QuotaWarningReminderIntervalDays, settings.BackupRetentionHoldDays));
        Assert.Equal(("https://feed.local", "https://dl.local", ""), (settings.DefaultVelopackUpdateFeedUrl, settings.TenantUserInviteDownloadUrl, settings.SmsProviderName));

        // A blank CSV becomes 7,1 for both reminder lists, port 0 becomes 587 and 0 hours becomes
        // 24. A lead of -1 becomes 3, 0 quota reminder days become 7 and a hold of -1 becomes 30,
        // while a blank URL leaves TcmbApiUrl null.
        Update(settings, csv: " ", port: 0, hours: 0, lead: -1, quotaDays: 0, hold: -1, url: " ");
        Assert.Equal(("7,1", "7,1", 587, 24, 3, 7, 30), (settings.SubscriptionExpiryReminderDaysCsv, settings.PaymentDueReminderDaysCsv,
            settings.OtpSmtpPort, settings.StorageUsageReconciliationIntervalHours, settings.MaintenanceNotificationLeadDays,
            settings.QuotaWarningReminderIntervalDays, settings.BackupRetentionHoldDays));
        Assert.Null(settings.TcmbApiUrl);

        // A negative migration lead is refused rather than defaulted, and nothing from that call
        // is applied. The values of the previous successful update remain, including a migration
        // lead of 1.
        Assert.Throws<DomainException>(() => Update(settings, migrationLead: -1));
        Assert.Equal(("7,1", 587, 1, 24), (settings.PaymentDueReminderDaysCsv, settings.OtpSmtpPort, settings.StorageMigrationLeadDays,
            settings.StorageUsageReconciliationIntervalHours));
    }

    [Fact]
    public void AuditLogEntry_shortcut_sets_the_action_and_blank_json_becomes_null()
    {
        var entity = Guid.Parse("6f1c1f1e-0000-4000-8000-000000000006");
        // The entity name is trimmed, and whitespace-only change JSON becomes null.
        var entry = AuditLogEntry.ForStatusChange(" Tenant ", entity, Operator, T0, " ");
        Assert.Equal(("Tenant", entity, AuditAction.StatusChanged, Operator, (string?)null, T0),
            (entry.EntityName, entry.EntityId, entry.Action, entry.ChangedByPlatformUserId, entry.ChangesJson, entry.ChangedAtUtc));

        // Non-blank JSON is kept verbatim with its leading space; only blank JSON is normalized.
        Assert.Equal(" {\"a\":1}", AuditLogEntry.ForUpdate("Tenant", entity, Operator, T0, " {\"a\":1}").ChangesJson);
    }

    /// <summary>
    /// Fills PlatformSettings.Update's long positional argument list with fixed values and exposes
    /// only the ones the tests vary. csv feeds both reminder lists and url feeds three URL
    /// arguments.
    /// </summary>
    private static void Update(PlatformSettings settings, string csv = "7", int port = 25, int hours = 1, int lead = 1,
        int quotaDays = 1, int hold = 1, string url = "https://x.local", int migrationLead = 1) =>
        settings.Update(StorageQuotaPolicy.Block, 0.2, 0.9, UserLimitPolicy.Block, 0.3, KillSwitchPolicy.FailClosed, 3,
            TwoFactorMethod.Totp, 2, 1000L, true, true, null!, "sms-key", false, "wa", "wa-key", csv, csv, 5, 10, true, false,
            "fx-user", "fx-pass", null, url, url, url, null, TcmbRateType.BanknoteSelling, 2, 50, 10, 18d, "api-key", true,
            "smtp.local", port, true, "mailer", "secret", "noreply@calritix.local", 1, migrationLead, 90, 7,
            SubscriptionDataDeletionMode.Automatic, " https://dl.local ", hours, lead, quotaDays, hold);
}
