/*
 * Wraps a Guid as a province identifier; New draws a fresh random Guid.
 */
using System;

namespace Calritix.Backup.Platform.Domain.Geography;

public readonly record struct ProvinceId(Guid Value)
{
    public static ProvinceId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}
