using System.Windows;

namespace Calritix.Platform.MessageBox.Ui;

/// <summary>
/// The application's message box: shows text with a caption, buttons and an icon and returns the
/// button the user chose. It is owned by the application's active window when called on the UI
/// thread with one open, so it stays in front of that window; otherwise it is shown on its own.
/// </summary>
public static class AppMessageBox
{
    public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
    {
        var owner = FindActiveWindow();
        return owner is null
            ? System.Windows.MessageBox.Show(text, caption, button, icon)
            : System.Windows.MessageBox.Show(owner, text, caption, button, icon);
    }

    /// <summary>
    /// Application.Windows may only be read on the application's own thread, so other threads (and
    /// a process with no Application) get no owner.
    /// </summary>
    private static Window? FindActiveWindow()
    {
        var application = Application.Current;
        if (application is null || !application.Dispatcher.CheckAccess())
        {
            return null;
        }

        return application.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive);
    }
}
