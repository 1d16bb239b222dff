/*
 * WhatsApp provisioning settings: an Enabled flag plus API key, phone and RegId.
 */
namespace Calritix.Backup.Application.Provisioning;

public sealed record ProvisioningWhatsAppSettings(
    bool Enabled,
    string ApiKey,
    string Phone,
    string RegId);
