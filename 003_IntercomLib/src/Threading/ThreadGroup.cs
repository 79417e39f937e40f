/*
 * Keeps a list of threads that are started, interrupted, awaited and cleared together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IntercomLib.Threading
{
    public class ThreadGroup
    {
        private readonly List<Thread> _threads = new List<Thread>();

        public void AddThread(Thread thread)
        {
            _threads.Add(thread);
        }

        public void StartAll()
        {
            // Starts only threads that were never started; a running or finished thread cannot be
            // started again.
            foreach (var thread in _threads.Where(t => (t.ThreadState & ThreadState.Unstarted) != 0))
            {
                thread.Start();
            }
        }

        /// <summary>
        /// Interrupt raises ThreadInterruptedException only when the thread blocks in a wait, sleep
        /// or join; a thread that never blocks keeps running.
        /// </summary>
        public void InterruptAll()
        {
            foreach (var thread in _threads.Where(t => t.IsAlive))
            {
                thread.Interrupt();
            }
        }

        /// <summary>
        /// Each live thread is joined inside its own task, so a single Task.WaitAll call applies
        /// one overall timeout. Threads still running when it expires are left running, and their
        /// join tasks keep waiting.
        /// </summary>
        public void WaitAll(int milliseconds)
        {
            var waitingTasks = _threads
                .Where(t => t.IsAlive)
                .Select(t => new Task(t.Join)).ToList();

            waitingTasks.ForEach(x => x.Start());

            Task.WaitAll(waitingTasks.ToArray(), milliseconds);
        }

        /// <summary>
        /// Forgets the threads without stopping or joining them.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < _threads.Count; i++)
            {
                _threads[i] = null;
            }

            _threads.Clear();
        }
    }
}
