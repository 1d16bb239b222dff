using System.Windows.Input;

namespace Calritix.Platform.Common.Mvvm;

/// <summary>
/// Command that runs an asynchronous operation. Each run gets its own cancellation token, which
/// <see cref="Cancel"/> cancels. While a run is in progress the command cannot execute, so a second
/// click does not start the operation twice.
/// </summary>
public sealed class AsyncRelayCommand : ICommand
{
    private readonly Func<CancellationToken, Task> execute;
    private readonly Func<bool>? canExecute;
    private CancellationTokenSource? runCancellation;

    public AsyncRelayCommand(Func<CancellationToken, Task> execute, Func<bool>? canExecute = null)
    {
        ArgumentNullException.ThrowIfNull(execute);
        this.execute = execute;
        this.canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    private bool IsRunning => runCancellation is not null;

    /// <summary>
    /// False while a run is in progress; otherwise the canExecute result, or true without one. The
    /// command parameter is ignored.
    /// </summary>
    public bool CanExecute(object? parameter) => !IsRunning && (canExecute?.Invoke() ?? true);

    /// <summary>
    /// Starts a run unless one is in progress. A run ended by its own cancellation is not an error.
    /// Any other exception is rethrown on the caller's synchronization context (the WPF dispatcher),
    /// where the application's unhandled-exception handler reports it.
    /// </summary>
    public async void Execute(object? parameter)
    {
        if (IsRunning)
        {
            return;
        }

        using var cancellation = new CancellationTokenSource();
        runCancellation = cancellation;
        RaiseCanExecuteChanged();
        try
        {
            await execute(cancellation.Token);
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
        }
        finally
        {
            runCancellation = null;
            RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Requests cancellation of the run in progress; does nothing when none is running.
    /// </summary>
    public void Cancel() => runCancellation?.Cancel();

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
