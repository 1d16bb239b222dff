namespace Calritix.Backup.Application.Notifications;

/// <summary>Bildirim metninde bir alan değişikliği. Eskisi bilinmiyorsa
/// <see cref="OldValue"/> null.</summary>
public sealed record ConfigurationFieldChange(string FieldLabel, string? OldValue, string NewValue);

/// <summary>Bildirim gövdesi: hangi kapsamda (<see cref="EntityKind"/>) hangi işlem (<see cref="ChangeKind"/>)
/// ve değişen alanlar.</summary>
public sealed record ConfigurationChangeNotice(
    ConfigurationEntityKind EntityKind, ConfigurationChangeKind ChangeKind,
    string EntityName, IReadOnlyList<ConfigurationFieldChange> FieldChanges);
