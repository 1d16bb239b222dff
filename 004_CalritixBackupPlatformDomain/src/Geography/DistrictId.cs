/*
 * Wraps a Guid as a district identifier; ToString prints the bare Guid.
 */
using System;

namespace Calritix.Backup.Platform.Domain.Geography;

public readonly record struct DistrictId(Guid Value)
{
    public static DistrictId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}
