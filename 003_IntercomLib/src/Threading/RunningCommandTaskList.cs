/*
 * Holds commands paired with their CancellableTask in insertion order. Remove and ContainsCommand
 * match on both Name and Guid, singling out one run. The two "same command" queries match on Name
 * alone, so any run of a command with that name counts. The list has no locking, and enumeration
 * walks the live list.
 */
using System.Collections.Generic;
using System.Linq;
using IntercomLib.Objects.Commands;

namespace IntercomLib.Threading
{
    public class RunningCommandTaskList : IEnumerable<RunningCommandTaskListItem>
    {
        private readonly List<RunningCommandTaskListItem> _runningCommandTaskList = new List<RunningCommandTaskListItem>();

        /// <summary>
        /// There is no duplicate check: adding the same command twice keeps two entries.
        /// </summary>
        public void Add(IclCommandObject command, CancellableTask commandTask)
        {
            _runningCommandTaskList.Add(new RunningCommandTaskListItem(command, commandTask));
        }

        /// <summary>
        /// Removes only the first entry matching both Name and Guid; an unknown command is ignored.
        /// </summary>
        public void Remove(IclCommandObject command)
        {
            var itemForRemove = _runningCommandTaskList.FirstOrDefault(x => x.Command.Name.Equals(command.Name) &&
                                                                            x.Command.Guid.Equals(command.Guid)
            );
            if (itemForRemove == null)
            {
                return;
            }

            _runningCommandTaskList.Remove(itemForRemove);
        }

        /// <summary>
        /// Drops all entries without cancelling their tasks.
        /// </summary>
        public void Clear()
        {
            _runningCommandTaskList.Clear();
        }

        /// <summary>
        /// May return the passed command itself if it was already added, since only Name is
        /// compared.
        /// </summary>
        public IclCommandObject GetFirstSameCommandAlreadyRunning(IclCommandObject command)
        {
            var runningItem = _runningCommandTaskList.FirstOrDefault(x => x.Command.Name.Equals(command.Name)
            );
            return runningItem?.Command;
        }

        public bool GetIsSameCommandAlreadyRunning(IclCommandObject command)
        {
            return _runningCommandTaskList.Any(x => x.Command.Name.Equals(command.Name)
            );
        }

        public bool ContainsCommand(IclCommandObject command)
        {
            return _runningCommandTaskList.Any(x => x.Command.Name.Equals(command.Name) &&
                                                    x.Command.Guid.Equals(command.Guid)
            );
        }

        public IEnumerator<RunningCommandTaskListItem> GetEnumerator()
        {
            return _runningCommandTaskList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
