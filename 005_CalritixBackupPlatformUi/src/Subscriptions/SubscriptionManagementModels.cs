/*
 * Two immutable records describe priced options, one for storage capacity and one for per-user
 * plans, and turn them into Turkish display text through ToString.
 */
namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed record StorageCapacityOption(
    int Gb,
    decimal Amount,
    string Currency,
    string BillingCycle,
    decimal VatRatePercent,
    bool IsVatIncluded,
    bool IsManualEntry = false)
{
    /// <summary>
    /// Any cycle other than Yearly or Monthly, null included, gets the legacy "no cycle" label.
    /// </summary>
    public string CycleLabel => BillingCycle switch
    {
        "Yearly" => "Yıllık",
        "Monthly" => "Aylık",
        _ => "Döngüsüz (eski kayıt)",
    };

    private string CapacityLabel => Gb == 0
        ? "Depolama Kapasitesi Yok (Sadece Yazılım/Config)"
        : $"{Gb} GB";

    /// <summary>
    /// Manual entries show only the capacity. A null cycle drops the cycle segment. For example,
    /// 100 GB Monthly shows capacity, cycle, then the amount with two decimals and the currency.
    /// </summary>
    public override string ToString()
        => IsManualEntry
            ? CapacityLabel
            : BillingCycle is null
                ? $"{CapacityLabel} - {Amount:N2} {Currency}"
                : $"{CapacityLabel} - {CycleLabel} - {Amount:N2} {Currency}";
}

// Kullanıcı fiyat planı satırı (aylık/yıllık)
public sealed record UserPricePlanOption(
    string BillingCycle,
    decimal UnitAmount,
    string Currency,
    decimal VatRatePercent,
    bool IsVatIncluded)
{
    /// <summary>
    /// Any value other than "Yearly", null included, is shown as monthly.
    /// </summary>
    public string CycleLabel => BillingCycle == "Yearly" ? "Yıllık" : "Aylık";
    public override string ToString() => $"{CycleLabel} - {UnitAmount:N2} {Currency} / kullanıcı";
}
