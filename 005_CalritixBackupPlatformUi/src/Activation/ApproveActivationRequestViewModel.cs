/*
 * Holds the optional free-text approval note, raising change notices through SetProperty.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Activation;

public sealed class ApproveActivationRequestViewModel : ViewModelBase
{
    private string? note;

    public string? Note
    {
        get => note;
        set => SetProperty(ref note, value);
    }
}
