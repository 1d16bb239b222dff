/*
 * Wraps a Guid as a platform settings key; ToString yields the bare Guid text.
 */
namespace Calritix.Backup.Platform.Domain.Settings;

public readonly record struct PlatformSettingsId(Guid Value)
{
    public static PlatformSettingsId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}
