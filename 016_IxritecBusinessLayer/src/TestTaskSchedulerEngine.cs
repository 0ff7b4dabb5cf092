/*
 * Runs queued tasks one at a time on a single thread-pool worker, and lets callers wait for or
 * check pending work. QueueTask appends to a shared list and starts a worker through Task.Run when
 * none is active. That worker drains the list in insertion order, and it restarts itself if items
 * arrive during its final emptiness check. The list is also the lock object for itself and for the
 * running flag. Callers can await WaitForAllOperationFinishAsync until every queued task has
 * completed. ThrowExceptionIfQueueIsNotEmpty and GetTasksInfo report leftover work by reading each
 * task's delegate through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Ixritec.BusinessLayer
{
    public class TestTaskSchedulerEngine : TaskScheduler, ITaskSchedulerEngine
    {
        /// <summary>
        /// Tasks in queue order. A task is removed only after it has executed, so the head is the
        /// task currently running. The list is also the lock object around itself and
        /// _schedulerRunning.
        /// </summary>
        private readonly List<Task> _tasks = new List<Task>();
        /// <summary>
        /// Reported as MaximumConcurrencyLevel. The single worker loop is what actually keeps
        /// execution to one task at a time.
        /// </summary>
        private readonly int _maxDegreeOfParallelism = 1;
        /// <summary>
        /// True while a worker started by NotifyThreadPoolOfPendingWork is draining the list. It is
        /// set and cleared only under the list lock.
        /// </summary>
        private bool _schedulerRunning;
        /// <summary>
        /// Per-thread flag that is true only on the worker thread while it runs RunTasks.
        /// TryExecuteTaskInline refuses inlining on every other thread.
        /// </summary>
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;
        /// <summary>
        /// Optional. When set, the worker calls it at start and stores the result in
        /// CurrentThreadId, and RunTasks resets that to 0 once the list is empty.
        /// </summary>
        public Func<int> GetCurrentThreadIdFunc { get; set; }
        public int CurrentThreadId { get; set; }
        public override sealed int MaximumConcurrencyLevel => _maxDegreeOfParallelism;
        public bool AllowMutex { get; set; }

        public TaskScheduler AsScheduler()
        {
            return this;
        }

        public void Restore()
        {
        }

        public void ThrowExceptionIfQueueIsNotEmpty()
        {
            lock (_tasks)
            {
                // Only unfinished tasks count. A task that has completed but has not yet been
                // removed after TryExecuteTask is ignored.
                var unstartedTask = (from x in _tasks where !x.IsCompleted select x).FirstOrDefault();
                if (unstartedTask != null)
                {
                    // Reads the Task field at index 1 of its runtime fields by reflection. It
                    // describes the value as an Action (unwrapping one level when the action's
                    // target is itself an Action), as another delegate, or by its plain string
                    // form.
                    var internalActionField = typeof (Task).GetRuntimeFields().ElementAt(1);
                    var dlgt = internalActionField.GetValue(unstartedTask) as Delegate;
                    var act = internalActionField.GetValue(unstartedTask) as Action;
                    if (act != null)
                    {
                        if (act.Target is Action)
                        {
                            act = (Action)act.Target;
                        }
                        throw new Exception("Task queue is not empty! " + _tasks.Count + " Action: " + act.Target + " " + act.GetMethodInfo().Name);
                    }
                    else if (dlgt != null)
                    {
                        throw new Exception("Task queue is not empty! Delegate: " + dlgt.Target + " " + dlgt.GetMethodInfo().Name);
                    }
                    else
                    {
                        throw new Exception("Task queue is not empty! " + internalActionField.GetValue(unstartedTask));
                    }
                }
            }
        }

        /// <summary>
        /// Completes only once every task in the list has completed. It awaits the first unfinished
        /// task and then calls itself again, so tasks queued in the meantime are handled by a later
        /// pass.
        /// </summary>
        public async Task WaitForAllOperationFinishAsync()
        {
            // Each pass yields for 10 ms before inspecting the list, including the final pass that
            // finds nothing unfinished.
            await Task.Delay(10);

            Task firstNotCompletedTask = null;
            lock (_tasks)
            {
                // The first unfinished task is chosen under the lock but awaited outside it, so
                // the worker can keep removing items while this method waits.
                if (_tasks.Any(x => !x.IsCompleted))
                {
                    firstNotCompletedTask = _tasks.First(x => !x.IsCompleted);
                }
            }

            if (firstNotCompletedTask != null)
            {
                await firstNotCompletedTask;

                await WaitForAllOperationFinishAsync();
            }
        }

        /// <summary>
        /// The TPL calls this when a task is started on this scheduler. A new worker is started
        /// only when none is running, so at most one worker loop drains the list.
        /// </summary>
        protected sealed override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                // add the task to our internal queue
                _tasks.Add(task);

                if (_schedulerRunning)
                {
                    // the scheduler is still running, no need for another thread
                }
                else
                {
                    _schedulerRunning = true;
                    NotifyThreadPoolOfPendingWork();
                }

            }
        }

        /// <summary>
        /// The worker is started on the default thread pool through Task.Run, not on this
        /// scheduler, so the worker itself never enters the list.
        /// </summary>
        private void NotifyThreadPoolOfPendingWork()
        {
            Task.Run(() =>
                     {
                         // note that the current thread is now processing work items. 
                         // this is necessary to enable inlining of tasks into this thread.

                         try
                         {
                             if (GetCurrentThreadIdFunc != null)
                             {
                                 CurrentThreadId = GetCurrentThreadIdFunc();
                             }
                             _currentThreadIsProcessingItems = true;
                             RunTasks();

                         }
                         finally
                         {
                             // reset our state now that we are exiting.
                             _currentThreadIsProcessingItems = false;
                         }
                     });
        }

        /// <summary>
        /// Repeatedly takes the head of the list and executes it. When the list is empty it
        /// returns. The finally block then re-checks under the lock: if a task was queued after the
        /// emptiness check, it keeps the running flag set and recurses instead of letting the
        /// worker exit.
        /// </summary>
        private void RunTasks()
        {
            var runAgain = false;
            try
            {
                // Process all available items in the queue.
                while (true)
                {
                    Task item;
                    lock (_tasks)
                    {
                        // done processing
                        if (_tasks.Count == 0)
                        {
                            return;
                        }

                        // Get the next item from the queue
                        item = _tasks[0];
                    }

                    // Execute the task we pulled out of the queue
                    TryExecuteTask(item);
                    // Removes by reference, so the right item is dropped even if inlining or
                    // TryDequeue changed the list while it ran. If the item is already gone,
                    // nothing is removed.
                    lock (_tasks)
                    {
                        _tasks.Remove(item);
                    }
                }
            }
            finally
            { 
                // We've drained the queue. 
                lock (_tasks)
                {
                    if (_tasks.Count > 0)
                    {
                        _schedulerRunning = true;
                        runAgain = true;
                    }
                    else
                    {
                        // Clearing the id here keeps CurrentThreadId at 0 whenever no worker is
                        // active.
                        CurrentThreadId = 0;
                        _schedulerRunning = false;
                    }
                }

                if (runAgain)
                {
                    RunTasks();
                }
            }
        }

        /// <summary>
        /// Inlining is allowed only on the worker thread. A task waited on from inside a running
        /// task then executes right there, instead of queuing behind a worker that is busy waiting
        /// for it.
        /// </summary>
        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // If this thread isn't already processing a task, we don't support inlining
            if (!_currentThreadIsProcessingItems)
            {
                return false;
            }

            // If the task was previously queued, remove it from the queue
            if (taskWasPreviouslyQueued)
            {
                // A queued task runs inline only if it could first be removed from the list, so
                // the worker loop cannot run it a second time.
                return TryDequeue(task) && TryExecuteTask(task);
            }

            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (_tasks)
            {
                return _tasks.Remove(task);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the list keeps
        /// changing.
        /// </summary>
        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
            {
                return _tasks.ToArray();
            }
        }

        /// <summary>
        /// Concatenates a description of every unfinished task, numbered from 1, using the same
        /// reflected field as ThrowExceptionIfQueueIsNotEmpty. Entries have no separator between
        /// them.
        /// </summary>
        public string GetTasksInfo()
        {
            string result = string.Empty;

            var i = 1;
            foreach (var task in (from x in _tasks where !x.IsCompleted select x).ToList())
            {
                var internalActionField = typeof(Task).GetRuntimeFields().ElementAt(1);
                var dlgt = internalActionField.GetValue(task) as Delegate;
                var act = internalActionField.GetValue(task) as Action;
                if (act != null)
                {
                    if (act.Target is Action)
                    {
                        act = (Action)act.Target;
                    }
                    result += "Task" + i + " Action: " + act.Target + " " + act.GetMethodInfo().Name;
                }
                else if (dlgt != null)
                {
                    result += "Task" + i + "Delegate: " + dlgt.Target + " " + dlgt.GetMethodInfo().Name;
                }
                else
                {
                    result += "Task" + i + "Detail: " + internalActionField.GetValue(task);
                }
                i++;
            }

            return result;
        }
    }
}
