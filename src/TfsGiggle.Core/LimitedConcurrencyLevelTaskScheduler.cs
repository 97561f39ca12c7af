/*
 * A TaskScheduler that caps how many of its tasks run at once. QueueTask appends to a shared list
 * and starts a thread-pool worker only while fewer than the limit are active. Each worker runs
 * tasks from the front of the list until it is empty and then retires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TfsGiggle.Core
{
    /// <summary>
    /// Runs its queued tasks on the thread pool, never more than maxDegreeOfParallelism at once.
    /// </summary>
    public sealed class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;
        /// <summary>
        /// Number of active workers, read and changed only under the lock on _tasks.
        /// </summary>
        private int _running;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
            {
                throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
            }

            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public override int MaximumConcurrencyLevel
        {
            get { return _maxDegreeOfParallelism; }
        }

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                // With a limit of 2 and three tasks queued, the first two calls each start a
                // worker and the third task only waits in the list for one of them.
                if (_running < _maxDegreeOfParallelism)
                {
                    _running++;
                    ThreadPool.UnsafeQueueUserWorkItem(_ => RunTasks(), null);
                }
            }
        }

        private void RunTasks()
        {
            while (true)
            {
                Task task;
                lock (_tasks)
                {
                    if (_tasks.Count == 0)
                    {
                        // Decremented under the same lock that saw the list empty, so a task
                        // queued at that moment is either taken by this worker or starts a new
                        // one.
                        _running--;
                        return;
                    }

                    task = _tasks.First.Value;
                    _tasks.RemoveFirst();
                }

                TryExecuteTask(task);
            }
        }

        /// <summary>
        /// Tasks run only on the scheduler's own workers, so that the limit holds.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
            {
                // Returns a copy, so the caller can enumerate it without holding the lock.
                return _tasks.ToArray();
            }
        }
    }
}
