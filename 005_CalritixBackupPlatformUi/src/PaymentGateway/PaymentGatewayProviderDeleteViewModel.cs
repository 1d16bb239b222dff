/*
 * Supplies the provider name for the delete prompt. ProviderDisplayName raises no change
 * notification, so HeaderText reflects the name only if it is set before binding reads it.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.PaymentGateway;

public sealed class PaymentGatewayProviderDeleteViewModel : ViewModelBase
{
    public string ProviderDisplayName { get; set; } = string.Empty;

    public string HeaderText => $"'{ProviderDisplayName}' ödeme sağlayıcısını KALICI olarak silmek üzeresiniz";
}
