namespace Calritix.Backup.Platform.Ui.Tenants;

/// <summary>
/// Kiracının tercih ettiği iletişim yöntemi seçeneği. Value matches the domain's
/// TenantContactMethod names (Email, Sms, WhatsApp).
/// </summary>
public sealed record TenantContactMethodOption(string Value, string Label)
{
    /// <summary>
    /// Lists without an item template show the label instead of the record's default text.
    /// </summary>
    public override string ToString() => Label;
}
