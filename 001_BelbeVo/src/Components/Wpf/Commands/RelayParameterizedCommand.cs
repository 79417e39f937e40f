using System;

namespace BelbeVo.Components.Wpf.Commands
{
    /// <summary>
    /// Command that hands its command parameter to the delegate; it can always execute.
    /// </summary>
    public class RelayParameterizedCommand : RelayCommand
    {
        public RelayParameterizedCommand(Action<object> execute) : base(execute, null)
        {
        }
    }
}
