/*
 * Holds the header and message for the yes/no confirmation window; the default header remains only
 * when a caller never sets one.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

public sealed class ProductSaveConfirmationViewModel : ViewModelBase
{
    private string headerText = "Kaydetmeyi Onayla";

    public string HeaderText
    {
        get => headerText;
        set => SetProperty(ref headerText, value);
    }
    private string message = string.Empty;

    public string Message
    {
        get => message;
        set => SetProperty(ref message, value);
    }
}
