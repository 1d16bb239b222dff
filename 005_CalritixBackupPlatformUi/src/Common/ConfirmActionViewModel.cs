using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Common;

public sealed class ConfirmActionViewModel : ViewModelBase
{
    private string headerText = string.Empty;
    private string bodyText = string.Empty;
    private string confirmButtonText = "Onayla";

    /// <summary>
    /// Both texts are required, so the object initializer must set them or the code does not
    /// compile. Callers that take the view model from the dialog set them after it is built, so
    /// each raises change notification.
    /// </summary>
    public required string HeaderText
    {
        get => headerText;
        set => SetProperty(ref headerText, value);
    }

    public required string BodyText
    {
        get => bodyText;
        set => SetProperty(ref bodyText, value);
    }

    public string ConfirmButtonText
    {
        get => confirmButtonText;
        set => SetProperty(ref confirmButtonText, value);
    }
}
