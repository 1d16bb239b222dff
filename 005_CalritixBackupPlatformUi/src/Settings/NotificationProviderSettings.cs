/*
 * Immutable settings record for notification channels; email starts enabled, while SMS and
 * WhatsApp start disabled.
 */
namespace Calritix.Backup.Platform.Ui.Settings;

public sealed record NotificationProviderSettings
{
    public bool EmailEnabled { get; init; } = true;

    public bool SmsEnabled { get; init; }

    /// <summary>
    /// Provider names and API keys stay empty strings until configured.
    /// </summary>
    public string SmsProviderName { get; init; } = string.Empty;

    public string SmsApiKey { get; init; } = string.Empty;

    public bool WhatsAppEnabled { get; init; }

    public string WhatsAppProviderName { get; init; } = string.Empty;

    public string WhatsAppApiKey { get; init; } = string.Empty;
}
