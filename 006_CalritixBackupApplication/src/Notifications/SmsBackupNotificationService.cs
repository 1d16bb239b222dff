/*
 * Sends short SMS texts for three kinds of events: a finished backup run, a configuration change
 * and a change in a source's database list. Each public method follows the same order: validate
 * arguments, check the per-event opt-in in the SMS options, collect non-blank recipient numbers,
 * then read provisioning for the API key and sender name. Any of those gates can end the call
 * silently; only a provisioning entry that is enabled but has no sender name throws. Message text
 * is built in Turkish by private helpers and carries the product name from the email options.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.Sms;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Platform.Common.Sms;

namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// SMS notification service backed by the VatanSMS gateway.
/// </summary>
public sealed class SmsBackupNotificationService : IBackupNotificationService
{
    /// <summary>
    /// Performs the actual gateway call; this class only decides whether and what to send.
    /// </summary>
    private readonly ISmsSender smsSender;
    /// <summary>
    /// Read on every notification, so changes to the provisioning file take effect without
    /// recreating the service.
    /// </summary>
    private readonly IProvisioningSettingsReader provisioningReader;

    public SmsBackupNotificationService(ISmsSender smsSender, IProvisioningSettingsReader provisioningReader)
    {
        this.smsSender = smsSender;
        this.provisioningReader = provisioningReader;
    }

    public async Task NotifyBackupCompletedAsync(
        BackupConfiguration configuration,
        BackupRunResult result,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(result);

        // A disabled channel or a status the user has not opted into ends the call before
        // recipients or provisioning are read.
        if (configuration.Sms.IsEnabled == false || ShouldNotify(configuration.Sms, result.Status) == false)
        {
            return;
        }

        var recipients = ResolvePhoneNumbers(configuration.Sms);
        // With no usable numbers there is nothing to send, so provisioning is not consulted.
        if (recipients.Count == 0)
        {
            return;
        }

        var provisioning = provisioningReader.TryReadSmsSettings();
        // Missing or disabled SMS provisioning is treated as "not set up" and skipped quietly
        // rather than reported as an error.
        if (provisioning is null || provisioning.Enabled == false)
        {
            return;
        }

        // The sender name check runs only after recipients and provisioning are confirmed, so a
        // missing name throws only when a message would really have gone out.
        if (string.IsNullOrWhiteSpace(provisioning.SenderName))
        {
            throw new InvalidOperationException(
                "VatanSMS gönderen adı (sender name) provizyon dosyasında tanımlı değil. Calritix Backup Platform'daki Provizyon ekranından SMS gönderen adını girip provizyon dosyasını yeniden üretmen gerekiyor.");
        }

        // The product name comes from the email options, so SMS and email share one display name.
        var message = CreateCompletedMessage(configuration.Email.ProductDisplayName, result);
        await smsSender.SendAsync(
            provisioning.ApiKey,
            provisioning.SenderName,
            recipients,
            message,
            cancellationToken).ConfigureAwait(false);
    }

    public async Task NotifyConfigurationChangedAsync(
        BackupConfiguration configuration,
        ConfigurationChangeNotice notice,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(notice);

        // Configuration changes have their own opt-in flag, separate from the run-status flags.
        if (configuration.Sms.IsEnabled == false || configuration.Sms.NotifyOnConfigurationChange == false)
        {
            return;
        }

        var recipients = ResolvePhoneNumbers(configuration.Sms);
        if (recipients.Count == 0)
        {
            return;
        }

        var provisioning = provisioningReader.TryReadSmsSettings();
        if (provisioning is null || provisioning.Enabled == false)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(provisioning.SenderName))
        {
            throw new InvalidOperationException(
                "VatanSMS gönderen adı (sender name) provizyon dosyasında tanımlı değil. Calritix Backup Platform'daki Provizyon ekranından SMS gönderen adını girip provizyon dosyasını yeniden üretmen gerekiyor.");
        }

        var message = CreateConfigChangeMessage(configuration.Email.ProductDisplayName, notice);
        await smsSender.SendAsync(
            provisioning.ApiKey,
            provisioning.SenderName,
            recipients,
            message,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// sourceName is not null-checked and is inserted into the text as given.
    /// </summary>
    public async Task NotifyDatabaseListChangedAsync(
        BackupConfiguration configuration,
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

        // Skips when both lists are empty, so a database scan that finds no difference never sends
        // anything.
        if (configuration.Sms.IsEnabled == false
            || configuration.Sms.NotifyOnDatabaseListChange == false
            || (newDatabaseNames.Count == 0 && missingDatabaseNames.Count == 0))
        {
            return;
        }

        var recipients = ResolvePhoneNumbers(configuration.Sms);
        if (recipients.Count == 0)
        {
            return;
        }

        var provisioning = provisioningReader.TryReadSmsSettings();
        if (provisioning is null || provisioning.Enabled == false)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(provisioning.SenderName))
        {
            throw new InvalidOperationException(
                "VatanSMS gönderen adı (sender name) provizyon dosyasında tanımlı değil. Calritix Backup Platform'daki Provizyon ekranından SMS gönderen adını girip provizyon dosyasını yeniden üretmen gerekiyor.");
        }

        // The affected job names only appear in the text when the change consists of missing
        // databases alone.
        var message = CreateDatabaseListChangedMessage(
            configuration.Email.ProductDisplayName,
            sourceName,
            newDatabaseNames,
            missingDatabaseNames,
            affectedJobNames);

        await smsSender.SendAsync(
            provisioning.ApiKey,
            provisioning.SenderName,
            recipients,
            message,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Blank or whitespace entries are dropped; the numbers are otherwise passed to the sender
    /// unchanged.
    /// </summary>
    private static List<string> ResolvePhoneNumbers(SmsOptions options)
    {
        return options.DefaultRecipients
            .Where(phone => !string.IsNullOrWhiteSpace(phone))
            .ToList();
    }

    /// <summary>
    /// Cancelled runs are never reported, while any status not listed here is always reported, so a
    /// newly added status produces messages until it is mapped.
    /// </summary>
    private static bool ShouldNotify(SmsOptions options, BackupRunStatus status)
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

        // HH gives a 24-hour clock, and the timestamp is FinishedAt formatted as day.month.year
        // hour:minute.
        return $"{productName}: Yedekleme {statusLabel}. ({result.FinishedAt:dd.MM.yyyy HH:mm})";
    }

    private static string CreateDatabaseListChangedMessage(
        string productName,
        string sourceName,
        IReadOnlyList<string> newDatabaseNames,
        IReadOnlyList<string> missingDatabaseNames,
        IReadOnlyList<string> affectedJobNames)
    {
        // When databases both appeared and vanished, only the two counts are reported and the
        // affected jobs are left out to keep the text short.
        if (missingDatabaseNames.Count > 0 && newDatabaseNames.Count > 0)
        {
            return $"{productName}: {sourceName} - {missingDatabaseNames.Count} veritabanı bulunamadı, {newDatabaseNames.Count} yeni veritabanı tespit edildi.";
        }

        if (missingDatabaseNames.Count > 0)
        {
            // For example, 2 missing databases and the job "Nightly" give "... seçili 2 veritabanı
            // artık bulunamıyor. Etkilenen işler: Nightly."
            var jobsPart = affectedJobNames.Count > 0 ? $" Etkilenen işler: {string.Join(", ", affectedJobNames)}." : string.Empty;
            return $"{productName}: {sourceName} sunucusunda seçili {missingDatabaseNames.Count} veritabanı artık bulunamıyor.{jobsPart}";
        }

        // Reached only when new databases exist and none are missing, because the caller already
        // returned when both lists were empty.
        return $"{productName}: {sourceName} sunucusunda {newDatabaseNames.Count} yeni veritabanı tespit edildi.";
    }

    private static string CreateConfigChangeMessage(string productName, ConfigurationChangeNotice notice)
    {
        // Unknown entity or change kinds fall back to generic labels instead of failing.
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

        return $"{productName}: {entityLabel} \"{notice.EntityName}\" {changeLabel}.";
    }
}
