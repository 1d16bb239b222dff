/*
 * Pairs a reason value with its display label; ToString returns the label.
 */
namespace Calritix.Backup.Platform.Ui.TenantUsers;

public sealed record TenantUserStatusReasonOption(string Value, string Label)
{
    public override string ToString() => Label;
}
