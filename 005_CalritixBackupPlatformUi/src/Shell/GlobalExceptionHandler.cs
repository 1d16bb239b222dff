/*
 * Routes unhandled exceptions from the WPF dispatcher, the AppDomain and unobserved tasks to one
 * error box that shows the exception message. Each call to Attach subscribes all three handlers
 * again, so attaching twice shows every error twice. Dispatcher errors are marked handled and task
 * errors are marked observed.
 */
using Calritix.Platform.MessageBox.Ui;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Calritix.Backup.Platform.Ui.Shell;

public sealed class GlobalExceptionHandler
{
    public void Attach(System.Windows.Application application)
    {
        ArgumentNullException.ThrowIfNull(application);

        application.DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    private static void OnDispatcherUnhandledException(
        object sender,
        DispatcherUnhandledExceptionEventArgs e)
    {
        ShowError(e.Exception);
        // Marking it handled stops WPF from ending the application after the box closes.
        e.Handled = true;
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject need not be an Exception, and such objects are not shown.
        if (e.ExceptionObject is Exception exception)
        {
            ShowError(exception);
        }
    }

    private static void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        ShowError(e.Exception);
        // Marks the exception observed, so the runtime does not escalate it.
        e.SetObserved();
    }

    private static void ShowError(Exception exception)
    {
        Dispatcher? dispatcher = System.Windows.Application.Current?.Dispatcher;

        // With no application or dispatcher, or when already on the UI thread, the box is shown on
        // the current thread.
        if (dispatcher is null || dispatcher.CheckAccess())
        {
            ShowErrorCore(exception);
            return;
        }

        // Invoke blocks the calling thread until the user closes the box.
        dispatcher.Invoke(() => ShowErrorCore(exception));
    }

    private static void ShowErrorCore(Exception exception)
    {
        AppMessageBox.Show(
            exception.Message,
            "Beklenmeyen Hata",
            MessageBoxButton.OK,
            MessageBoxImage.Error);
    }
}
