/*
 * Wraps an async delegate as an ICommand that blocks re-entry while the task runs and routes any
 * exception to a callback instead of letting it escape the async void Execute.
 */
using System.Windows.Input;

namespace BravoTo.App.ViewModels;

/// <summary>
/// Asenkron komut: çalışırken yeniden başlamaz (CanExecute false), hata onError'a iletilir.
/// </summary>
public class AsyncRelayCommand : ICommand
{
    private readonly Func<Task> _execute;
    private readonly Action<Exception> _onError;
    private bool _isRunning;

    public AsyncRelayCommand(Func<Task> execute, Action<Exception> onError)
    {
        _execute = execute;
        _onError = onError;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => !_isRunning;

    public async void Execute(object? parameter)
    {
        if (_isRunning) return;
        // The flag is set before the first await, so a second click during the run returns early,
        // and CanExecuteChanged lets bound controls disable themselves until the finally block
        // clears it.
        SetRunning(true);
        try
        {
            await _execute();
        }
        catch (Exception ex)
        {
            _onError(ex);
        }
        finally
        {
            SetRunning(false);
        }
    }

    private void SetRunning(bool running)
    {
        _isRunning = running;
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
