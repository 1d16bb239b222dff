/*
 * Pairs a stored value with the label that ToString returns.
 */
namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed record PaymentMethodOption(string Value, string Label)
{
    public override string ToString() => Label;
}
