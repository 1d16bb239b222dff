namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Aktif ilçeler listesi (combobox için).
/// </summary>
public sealed record DistrictOption(Guid DistrictId, string Name)
{
    /// <summary>
    /// Overrides the record's generated ToString, which would print both members.
    /// </summary>
    public override string ToString() => Name;
}
