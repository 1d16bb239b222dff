/*
 * Sends every backup notification over three channels in a fixed sequence: SMS, then WhatsApp,
 * then email, each awaited before the next starts. The SMS and WhatsApp calls go through
 * TryNotifyBestEffortAsync, which logs any exception as a warning and returns, so a failure there
 * never stops the later channels. Email is awaited directly, so an exception from it reaches the
 * caller after the other two channels have already been tried.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Shared.Configuration;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// Bildirimi SMS, WhatsApp ve e-posta kanallarından gönderen birleşik (composite)
/// implementasyon. SMS ve WhatsApp kanalları birbirinden bağımsız olarak denenir; bu kanallardaki
/// bir hata yalnızca uyarı olarak loglanır ve ardından gelen kanalların gönderilmesini engellemez.
/// E-posta en son gönderilir.
/// </summary>
public sealed class CompositeBackupNotificationService : IBackupNotificationService
{
    private readonly EmailBackupNotificationService email;
    private readonly SmsBackupNotificationService sms;
    private readonly WhatsAppBackupNotificationService whatsApp;
    private readonly ILogger<CompositeBackupNotificationService> logger;

    public CompositeBackupNotificationService(EmailBackupNotificationService email,
        SmsBackupNotificationService sms, WhatsAppBackupNotificationService whatsApp,
        ILogger<CompositeBackupNotificationService> logger)
    {
        this.email = email;
        this.sms = sms;
        this.whatsApp = whatsApp;
        this.logger = logger;
    }

    public async Task NotifyBackupCompletedAsync(BackupConfiguration configuration,
        BackupRunResult result, CancellationToken cancellationToken = default)
    {
        // The call is wrapped in a lambda so that a throw before the task is even returned still
        // happens inside the try block of TryNotifyBestEffortAsync.
        await TryNotifyBestEffortAsync("SMS",
            () => sms.NotifyBackupCompletedAsync(configuration, result, cancellationToken)).ConfigureAwait(false);
        await TryNotifyBestEffortAsync("WhatsApp",
            () => whatsApp.NotifyBackupCompletedAsync(configuration, result, cancellationToken))
            .ConfigureAwait(false);
        // Not wrapped: an email failure propagates, so this call must stay last or it would block
        // the other channels.
        await email.NotifyBackupCompletedAsync(configuration, result, cancellationToken).ConfigureAwait(false);
    }

    public async Task NotifyConfigurationChangedAsync(BackupConfiguration configuration,
        ConfigurationChangeNotice notice, CancellationToken cancellationToken = default)
    {
        await TryNotifyBestEffortAsync("SMS", () =>
            sms.NotifyConfigurationChangedAsync(configuration, notice, cancellationToken)).ConfigureAwait(false);
        await TryNotifyBestEffortAsync("WhatsApp", () =>
            whatsApp.NotifyConfigurationChangedAsync(configuration, notice, cancellationToken))
            .ConfigureAwait(false);
        await email.NotifyConfigurationChangedAsync(configuration, notice, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task NotifyDatabaseListChangedAsync(BackupConfiguration configuration, string sourceName,
        IReadOnlyList<string> newDatabaseNames, IReadOnlyList<string> missingDatabaseNames,
        IReadOnlyList<string> affectedJobNames, CancellationToken cancellationToken = default)
    {
        await TryNotifyBestEffortAsync("SMS", () => sms.NotifyDatabaseListChangedAsync(configuration, sourceName,
            newDatabaseNames, missingDatabaseNames, affectedJobNames, cancellationToken)).ConfigureAwait(false);
        await TryNotifyBestEffortAsync("WhatsApp", () => whatsApp.NotifyDatabaseListChangedAsync(configuration,
                sourceName, newDatabaseNames, missingDatabaseNames, affectedJobNames, cancellationToken))
            .ConfigureAwait(false);
        await email.NotifyDatabaseListChangedAsync(configuration, sourceName, newDatabaseNames,
            missingDatabaseNames, affectedJobNames, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Catching Exception also catches OperationCanceledException, so cancellation during SMS or
    /// WhatsApp is only logged and the next channel is still attempted.
    /// </summary>
    private async Task TryNotifyBestEffortAsync(string channelName, Func<Task> send)
    {
        try
        {
            await send().ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // The channel name goes into the structured Channel property, so warnings can be
            // filtered per channel.
            logger.LogWarning(exception, "{Channel} bildirimi gönderilemedi.", channelName);
        }
    }
}
