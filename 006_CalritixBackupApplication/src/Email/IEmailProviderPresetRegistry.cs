/*
 * Contract that exposes email provider presets. List returns the whole collection of presets. Get
 * returns the preset for one EmailProviderKind, a type from the platform's common email library,
 * and its result is not nullable.
 */
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Application.Sms;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Application.WhatsApp;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Notifications;
using Calritix.Backup.Shared.Platform;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Logging;
using Calritix.Platform.Common.Email;

namespace Calritix.Backup.Application.Email;

public interface IEmailProviderPresetRegistry
{
    IReadOnlyCollection<EmailProviderPreset> List();

    EmailProviderPreset Get(Calritix.Platform.Common.Email.EmailProviderKind provider);
}
