/*
 * Holds a title and message for a placeholder screen; both are set once in the constructor and
 * never change.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class ComingSoonViewModel : ViewModelBase
{
    public ComingSoonViewModel(string title, string message)
    {
        Title = title;
        Message = message;
    }

    public string Title { get; }

    public string Message { get; }
}
