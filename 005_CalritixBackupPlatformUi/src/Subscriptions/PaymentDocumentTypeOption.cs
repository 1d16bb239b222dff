namespace Calritix.Backup.Platform.Ui.Subscriptions;

/// <summary>
/// Value is the document type code sent with an upload (Receipt, Invoice, Voucher, Other); Label is
/// what staff see.
/// </summary>
public sealed record PaymentDocumentTypeOption(string Value, string Label)
{
    /// <summary>
    /// Lets a list with no item template show the label.
    /// </summary>
    public override string ToString() => Label;
}
