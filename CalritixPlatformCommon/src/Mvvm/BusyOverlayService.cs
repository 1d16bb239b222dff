namespace Calritix.Platform.Common.Mvvm;

/// <summary>
/// One overlay state for the whole application (registered as a singleton). Calls are expected on
/// the UI thread, since the bindings read the state there.
/// </summary>
public sealed class BusyOverlayService : ViewModelBase, IBusyOverlayService
{
    private bool isBusy;
    private string message = string.Empty;

    public bool IsBusy
    {
        get => isBusy;
        private set => SetProperty(ref isBusy, value);
    }

    public string Message
    {
        get => message;
        private set => SetProperty(ref message, value);
    }

    /// <summary>
    /// Shows the overlay with message; a second Show only replaces the text.
    /// </summary>
    public void Show(string message)
    {
        Message = message;
        IsBusy = true;
    }

    /// <summary>
    /// Hides the overlay and clears its text.
    /// </summary>
    public void Hide()
    {
        IsBusy = false;
        Message = string.Empty;
    }
}
