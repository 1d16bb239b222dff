namespace Calritix.Backup.Platform.Ui.Products;

using Calritix.Platform.Common.Mvvm;

/// <summary>
/// ViewModel for <see cref="ProductPriceDeleteDialog"/> — simple confirmation modal; no
/// field editing, just a confirm/cancel decision.
/// </summary>
public sealed class ProductPriceDeleteViewModel : ViewModelBase
{
    /// <summary>
    /// Neither this nor HeaderText raises change notification, so set it before the dialog is
    /// shown.
    /// </summary>
    public string AmountDisplay { get; set; } = string.Empty;

    public string HeaderText => $"'{AmountDisplay}' fiyatını KALICI olarak silmek üzeresiniz";
}
