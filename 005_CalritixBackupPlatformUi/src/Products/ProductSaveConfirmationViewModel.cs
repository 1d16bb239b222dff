using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

public sealed class ProductSaveConfirmationViewModel : ViewModelBase
{
    /// <summary>
    /// Generic header used when a caller does not supply its own.
    /// </summary>
    public string HeaderText { get; set; } = "Kaydetmeyi Onayla";
    public string Message { get; set; } = string.Empty;
}
