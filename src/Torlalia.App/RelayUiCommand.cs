using System.Windows.Input;

namespace Torlalia.App;

/// <summary>Minimal <see cref="ICommand"/> over a delegate.</summary>
internal sealed class RelayUiCommand : ICommand
{
    /// <summary>
    /// Invoked as given, with no check here for a null delegate.
    /// </summary>
    private readonly Action _execute;

    public RelayUiCommand(Action execute)
    {
        _execute = execute;
    }

    /// <summary>The command is always enabled, so this is never raised.</summary>
    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    /// <summary>
    /// Always true, so the empty event accessors above lose no notifications.
    /// </summary>
    public bool CanExecute(object? parameter)
    {
        return true;
    }

    public void Execute(object? parameter)
    {
        _execute();
    }
}
