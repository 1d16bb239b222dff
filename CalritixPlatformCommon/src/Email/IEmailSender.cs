namespace Calritix.Platform.Common.Email;

/// <summary>
/// Sends one message through the server and sender described by the options; failures throw.
/// </summary>
public interface IEmailSender
{
    Task SendAsync(EmailOptions options, EmailMessage message, CancellationToken cancellationToken = default);
}
