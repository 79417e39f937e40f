/*
 * Adapts delegates to ICommand: Execute passes the command parameter to the action, and CanExecute
 * asks the predicate or, when none was given, allows execution.
 */
using System;
using System.Windows.Input;

namespace BelbeVo.Components.Wpf.Commands
{
    /// <summary>
    /// Command that runs a delegate; CanExecute is re-queried through the CommandManager.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// The parameterless action ignores the command parameter, and the null predicate makes
        /// this command always executable.
        /// </summary>
        public RelayCommand(Action execute) : this(_ => execute(), null)
        {
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
