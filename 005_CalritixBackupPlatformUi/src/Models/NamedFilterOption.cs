namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Generic ComboBox filtresi — Id null ise "Tümü" anlamına gelir.
/// </summary>
public sealed class NamedFilterOption
{
    /// <summary>
    /// Required yet nullable: callers must set it explicitly, and null means no filter.
    /// </summary>
    public required string? Id { get; init; }

    public required string Label { get; init; }

    public static NamedFilterOption For(string? id, string label) =>
        new() { Id = id, Label = label };

    public static NamedFilterOption All { get; } = For(null, "Tümü");
}
