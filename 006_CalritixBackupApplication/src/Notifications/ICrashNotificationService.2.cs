using Calritix.Backup.Application.Email;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Application.Sms;
using Calritix.Backup.Application.WhatsApp;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Email;
using Calritix.Backup.Shared.Notifications;
using Calritix.Backup.Shared.Serilog;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// Reports a crash for the given host.
/// </summary>
public interface ICrashNotificationService
{
    Task NotifyCrashAsync(string hostName, Exception exception, CancellationToken cancellationToken = default);
}
