/*
 * Contract that sends one SMS message to a list of phone numbers using an API key and a sender
 * name.
 */
using Calritix.Platform.Common.Sms;
using Calritix.Backup.Application.Platform;

namespace Calritix.Backup.Application.Sms;

public interface ISmsSender
{
    Task SendAsync(
        string apiKey,
        string senderName,
        IReadOnlyList<string> phoneNumbers,
        string message,
        CancellationToken cancellationToken = default);
}
