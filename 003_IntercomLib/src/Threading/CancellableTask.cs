/*
 * Pairs a Task that produces a CommandExecutionWrapperResult with a CancellationTokenSource.
 * StartTask calls Task.Start, so the task must be created unstarted and started only once.
 * CancelTask only signals the token, and the task stops early only if its body observes that
 * token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace IntercomLib.Threading
{
    public class CancellableTask
    {
        public Task<CommandExecutionWrapperResult> Task { get; }

        private readonly CancellationTokenSource _cancellationTokenSource;

        public CancellableTask(Task<CommandExecutionWrapperResult> task,
            CancellationTokenSource cancellationTokenSource)
        {
            Task = task;
            _cancellationTokenSource = cancellationTokenSource;
        }

        public void StartTask()
        {
            Task.Start();
        }

        public void CancelTask()
        {
            _cancellationTokenSource.Cancel();
        }
    }
}
