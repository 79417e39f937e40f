using System;
using System.Windows.Input;

namespace BelbeVo.Components.Wpf.Commands
{
    /// <summary>
    /// Command that hands its command parameter to the delegate; it can always execute.
    /// </summary>
    public class RelayParameterizedCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayParameterizedCommand(Action<object> execute)
        {
            _execute = execute;
        }

        // Never raised: the command can always execute.
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
