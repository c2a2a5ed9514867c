/*
 * Wraps a delegate as a WPF ICommand. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so WPF re-queries the predicate on its own. Without a predicate
 * the command is always enabled, and the parameter is ignored.
 */
using System;
using System.Windows.Input;

namespace CytaVex.SetupUI
{
    public sealed class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object? parameter) => _execute();
    }
}
