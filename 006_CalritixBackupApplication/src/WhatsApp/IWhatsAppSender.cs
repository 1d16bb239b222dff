/*
 * Contract that sends one WhatsApp message to a list of phone numbers with an API key and regId,
 * returning a string.
 */
using Calritix.Platform.Common.WhatsApp;
using System.Text.Json;
using Calritix.Backup.Application.Platform;

namespace Calritix.Backup.Application.WhatsApp;

public interface IWhatsAppSender
{
    Task<string> SendAsync(
        string apiKey,
        string regId,
        IReadOnlyList<string> phoneNumbers,
        string message,
        CancellationToken cancellationToken = default);
}
