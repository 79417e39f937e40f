/*
 * Immutable entry linking a command to its CancellableTask; both references are stored as given.
 */
using IntercomLib.Objects.Commands;

namespace IntercomLib.Threading
{
    public class RunningCommandTaskListItem
    {
        public RunningCommandTaskListItem(IclCommandObject command, CancellableTask commandCancellableTask)
        {
            CommandCancellableTask = commandCancellableTask;
            Command = command;
        }

        public CancellableTask CommandCancellableTask { get; }
        public IclCommandObject Command { get; }
    }
}
