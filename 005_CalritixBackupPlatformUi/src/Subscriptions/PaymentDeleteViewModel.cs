using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

/// <summary>
/// Carries the amount shown in the payment delete confirmation header.
/// </summary>
public sealed class PaymentDeleteViewModel : ViewModelBase
{
    /// <summary>
    /// Amount and Currency raise no change notification; the dialog reads HeaderText when it opens.
    /// </summary>
    public decimal Amount { get; set; }

    public string Currency { get; set; } = string.Empty;

    public string HeaderText => $"{Amount:N2} {Currency} tutarındaki ödemeyi KALICI olarak silmek üzeresiniz";
}
