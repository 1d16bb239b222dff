/*
 * Immutable settings record for WhatsApp provisioning: an enabled flag, plus Phone and RegId
 * strings that default to empty rather than null.
 */
namespace Calritix.Backup.Platform.Ui.Provisioning;

public sealed record ProvisioningWhatsAppSettings
{
    public bool Enabled { get; init; }

    public string Phone { get; init; } = string.Empty;

    public string RegId { get; init; } = string.Empty;
}
