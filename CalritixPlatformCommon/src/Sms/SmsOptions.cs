namespace Calritix.Platform.Common.Sms;

/// <summary>
/// SMS notification settings: which events are sent and to which phone numbers. Off by default.
/// </summary>
public sealed class SmsOptions
{
    public bool IsEnabled { get; set; }

    public bool NotifyOnSuccess { get; set; }

    public bool NotifyOnPartialSuccess { get; set; } = true;

    public bool NotifyOnFailure { get; set; } = true;

    public bool NotifyOnConfigurationChange { get; set; } = true;

    public bool NotifyOnDatabaseListChange { get; set; } = true;

    public List<string> DefaultRecipients { get; set; } = [];
}
