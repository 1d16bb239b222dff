/*
 * Contract that reads provisioning settings for email, storage, general, SMS and WhatsApp, each as
 * a nullable result. Diagnose returns a diagnostics result.
 */
using Calritix.Platform.Common.Email;

namespace Calritix.Backup.Application.Provisioning;

public interface IProvisioningSettingsReader
{
    ProvisioningEmailSettings? TryReadEmailSettings();

    ProvisioningStorageSettings? TryReadStorageSettings();

    ProvisioningDiagnosticsResult Diagnose();

    ProvisioningGeneralSettings? TryReadGeneralSettings();

    ProvisioningSmsSettings? TryReadSmsSettings();

    ProvisioningWhatsAppSettings? TryReadWhatsAppSettings();
}
