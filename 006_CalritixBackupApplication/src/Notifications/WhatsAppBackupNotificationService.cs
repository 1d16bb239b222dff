/*
 * Sends WhatsApp messages for finished backup runs, configuration changes and database list
 * changes. The gating order matches the SMS service: channel and per-event opt-in, then non-blank
 * recipients, then provisioning. Unlike the SMS service, incomplete provisioning never throws; it
 * is skipped silently. Message texts and their Turkish wording are built by private helpers.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.WhatsApp;
using Calritix.Platform.Common.WhatsApp;

namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// WhatsApp notification service.
/// </summary>
public sealed class WhatsAppBackupNotificationService : IBackupNotificationService
{
    private readonly IWhatsAppSender whatsAppSender;
    /// <summary>
    /// Read on each call through ResolveProvisioning, so provisioning edits apply to the next
    /// message.
    /// </summary>
    private readonly IProvisioningSettingsReader provisioningReader;

    public WhatsAppBackupNotificationService(
        IWhatsAppSender whatsAppSender,
        IProvisioningSettingsReader provisioningReader)
    {
        this.whatsAppSender = whatsAppSender;
        this.provisioningReader = provisioningReader;
    }

    public async Task NotifyBackupCompletedAsync(
        Shared.Configuration.BackupConfiguration configuration,
        BackupRunResult result,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(result);

        // Cancelled runs and statuses the user has not opted into stop here, before any
        // provisioning read.
        if (configuration.WhatsApp.IsEnabled == false || ShouldNotify(configuration.WhatsApp, result.Status) == false)
        {
            return;
        }

        var recipients = ResolvePhoneNumbers(configuration.WhatsApp);
        // An empty recipient list avoids reading provisioning at all.
        if (recipients.Count == 0)
        {
            return;
        }

        // Null covers three cases: no provisioning entry, a disabled one, or a missing API key or
        // registration id.
        var provisioning = ResolveProvisioning();
        if (provisioning is null)
        {
            return;
        }

        // Uses the email options' product name so every channel labels messages the same way.
        var message = CreateCompletedMessage(configuration.Email.ProductDisplayName, result);
        await whatsAppSender.SendAsync(provisioning.ApiKey, provisioning.RegId, recipients, message, cancellationToken).ConfigureAwait(false);
    }

    public async Task NotifyConfigurationChangedAsync(
        Shared.Configuration.BackupConfiguration configuration,
        ConfigurationChangeNotice notice,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(notice);

        // Configuration change messages depend only on their own flag, not on run-status
        // preferences.
        if (configuration.WhatsApp.IsEnabled == false || configuration.WhatsApp.NotifyOnConfigurationChange == false)
        {
            return;
        }

        var recipients = ResolvePhoneNumbers(configuration.WhatsApp);
        if (recipients.Count == 0)
        {
            return;
        }

        var provisioning = ResolveProvisioning();
        if (provisioning is null)
        {
            return;
        }

        var message = CreateConfigChangeMessage(configuration.Email.ProductDisplayName, notice);
        await whatsAppSender.SendAsync(provisioning.ApiKey, provisioning.RegId, recipients, message, cancellationToken).ConfigureAwait(false);
    }

    public async Task NotifyDatabaseListChangedAsync(
        Shared.Configuration.BackupConfiguration configuration,
        string sourceName,
        IReadOnlyList<string> newDatabaseNames,
        IReadOnlyList<string> missingDatabaseNames,
        IReadOnlyList<string> affectedJobNames,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(newDatabaseNames);
        ArgumentNullException.ThrowIfNull(missingDatabaseNames);
        ArgumentNullException.ThrowIfNull(affectedJobNames);

        // No differences in either list means nothing worth reporting.
        if (configuration.WhatsApp.IsEnabled == false
            || configuration.WhatsApp.NotifyOnDatabaseListChange == false
            || (newDatabaseNames.Count == 0 && missingDatabaseNames.Count == 0))
        {
            return;
        }

        var recipients = ResolvePhoneNumbers(configuration.WhatsApp);
        if (recipients.Count == 0)
        {
            return;
        }

        var provisioning = ResolveProvisioning();
        if (provisioning is null)
        {
            return;
        }

        // Affected job names are included in the text only when databases went missing and none
        // were added.
        var message = CreateDatabaseListChangedMessage(
            configuration.Email.ProductDisplayName,
            sourceName,
            newDatabaseNames,
            missingDatabaseNames,
            affectedJobNames);

        await whatsAppSender.SendAsync(provisioning.ApiKey, provisioning.RegId, recipients, message, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns settings only when both credentials the sender needs are non-blank, so SendAsync is
    /// never called with an empty key or id.
    /// </summary>
    private ProvisioningWhatsAppSettings? ResolveProvisioning()
    {
        var provisioning = provisioningReader.TryReadWhatsAppSettings();
        if (provisioning is null || provisioning.Enabled == false)
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(provisioning.ApiKey) || string.IsNullOrWhiteSpace(provisioning.RegId))
        {
            return null;
        }

        return provisioning;
    }

    /// <summary>
    /// Whitespace-only entries are removed; the remaining numbers are not reformatted.
    /// </summary>
    private static List<string> ResolvePhoneNumbers(WhatsAppOptions options)
    {
        return options.DefaultRecipients
            .Where(phone => !string.IsNullOrWhiteSpace(phone))
            .ToList();
    }

    /// <summary>
    /// Statuses outside the listed four default to notifying, while Cancelled is always suppressed.
    /// </summary>
    private static bool ShouldNotify(WhatsAppOptions options, BackupRunStatus status)
    {
        return status switch
        {
            BackupRunStatus.Succeeded => options.NotifyOnSuccess,
            BackupRunStatus.PartiallySucceeded => options.NotifyOnPartialSuccess,
            BackupRunStatus.Failed => options.NotifyOnFailure,
            BackupRunStatus.Cancelled => false,
            _ => true
        };
    }

    private static string CreateCompletedMessage(string productName, BackupRunResult result)
    {
        var statusLabel = result.Status switch
        {
            BackupRunStatus.Succeeded => "başarılı",
            BackupRunStatus.PartiallySucceeded => "kısmi başarılı",
            BackupRunStatus.Failed => "BAŞARISIZ",
            BackupRunStatus.Cancelled => "iptal edildi",
            _ => "tamamlandı"
        };

        // The run's finish time is shown with a 24-hour clock as day.month.year hour:minute.
        return $"{productName}: Yedekleme {statusLabel}. ({result.FinishedAt:dd.MM.yyyy HH:mm})";
    }

    private static string CreateDatabaseListChangedMessage(
        string productName,
        string sourceName,
        IReadOnlyList<string> newDatabaseNames,
        IReadOnlyList<string> missingDatabaseNames,
        IReadOnlyList<string> affectedJobNames)
    {
        // With both additions and removals only the counts appear, so affected jobs are omitted in
        // this branch.
        if (missingDatabaseNames.Count > 0 && newDatabaseNames.Count > 0)
        {
            return $"{productName}: {sourceName} - {missingDatabaseNames.Count} veritabanı bulunamadı, {newDatabaseNames.Count} yeni veritabanı tespit edildi.";
        }

        if (missingDatabaseNames.Count > 0)
        {
            // An empty job list adds nothing, leaving the sentence ending at "bulunamıyor."
            var jobsPart = affectedJobNames.Count > 0 ? $" Etkilenen işler: {string.Join(", ", affectedJobNames)}." : string.Empty;
            return $"{productName}: {sourceName} sunucusunda seçili {missingDatabaseNames.Count} veritabanı artık bulunamıyor.{jobsPart}";
        }

        // Only reachable with new databases and no missing ones, since the caller returned on two
        // empty lists.
        return $"{productName}: {sourceName} sunucusunda {newDatabaseNames.Count} yeni veritabanı tespit edildi.";
    }

    private static string CreateConfigChangeMessage(string productName, ConfigurationChangeNotice notice)
    {
        // Any entity kind not listed is labelled with the generic "Yapılandırma".
        var entityLabel = notice.EntityKind switch
        {
            ConfigurationEntityKind.BackupJob => "Yedekleme işi",
            ConfigurationEntityKind.DatabaseSource => "Veritabanı kaynağı",
            ConfigurationEntityKind.FileSource => "Dosya kaynağı",
            _ => "Yapılandırma"
        };

        var changeLabel = notice.ChangeKind switch
        {
            ConfigurationChangeKind.Created => "eklendi",
            ConfigurationChangeKind.Updated => "değiştirildi",
            ConfigurationChangeKind.Deleted => "kaldırıldı",
            _ => "değişti"
        };

        // The entity name is wrapped in quotes so names containing spaces read clearly.
        return $"{productName}: {entityLabel} \"{notice.EntityName}\" {changeLabel}.";
    }
}
