/*
 * Forwards each Execute call, with its parameter, to one delegate. CanExecute is always true, so
 * the CanExecuteChanged accessors discard subscribers because the event never needs raising.
 */
using System.Windows.Input;

namespace BravoTo.App.ViewModels;

/// <summary>Her zaman çalıştırılabilir, parametre alan basit komut.</summary>
public class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;

    public RelayCommand(Action<object?> execute)
    {
        _execute = execute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => _execute(parameter);
}
