using System.ComponentModel;

namespace Calritix.Platform.Common.Mvvm;

/// <summary>
/// The main window's shared "please wait" overlay. Long operations call Show before and Hide after
/// (in a finally); the shell binds IsBusy and Message, which raise PropertyChanged.
/// </summary>
public interface IBusyOverlayService : INotifyPropertyChanged
{
    bool IsBusy { get; }

    string Message { get; }

    void Show(string message);

    void Hide();
}
