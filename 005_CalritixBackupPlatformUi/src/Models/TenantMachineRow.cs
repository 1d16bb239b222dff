/*
 * Grid row for one registered machine of a tenant, deriving an active/passive label and the name
 * to show for it.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>Tek bir abonenin tek bir bilgisayarini temsil eden, grid satiri icin sade model.</summary>
public sealed class TenantMachineRow
{
    public required string MachineId { get; init; }
    public required string TenantId { get; init; }
    public required string TenantTitle { get; init; }
    public required string MachineName { get; init; }
    public required string Fingerprint { get; init; }
    public string? ResponsiblePersonName { get; init; }
    public string? ResponsiblePersonContact { get; init; }
    public bool IsActive { get; init; }
    public DateTimeOffset RegisteredAtUtc { get; init; }
    public uint Version { get; init; }

    public string StatusText => IsActive ? "Aktif" : "Pasif";
    /// <summary>
    /// Uses the responsible person's name when it has non-whitespace text, so a name of "  " falls
    /// back to MachineName.
    /// </summary>
    public string DisplayName => !string.IsNullOrWhiteSpace(ResponsiblePersonName) ? ResponsiblePersonName : MachineName;
}
