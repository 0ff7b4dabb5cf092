/*
 * Runs queued tasks one at a time in arrival order. QueueTask appends to a locked list and starts
 * a thread-pool worker only if none is active; the worker drains the list and exits once it is
 * empty. With AllowMutex set, each task runs while holding a named system mutex, and a task whose
 * wait times out goes back to the head of the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Core.AyncSupport
{
    public class CustomTaskSchedulerEngine : TaskScheduler, ITaskSchedulerEngine
    {
        /// <summary>
        /// Pending tasks in FIFO order, guarded by locking the list itself.
        /// </summary>
        private readonly List<Task> _tasks = new List<Task>();
        private readonly int _maxDegreeOfParallelism = 1;
        private bool _schedulerRunning;
        [ThreadStatic] private static bool _currentThreadIsProcessingItems;

        public Func<int> GetCurrentThreadIdFunc { get; set; }
        public int CurrentThreadId { get; set; }

        protected sealed override void QueueTask(Task task)
        {
            //Add Task to queue
            lock (_tasks)
            {
                _tasks.Add(task);

                // The flag and the list share one lock, so a task queued while the worker is
                // exiting is either drained by that worker or starts a new one.
                if (!_schedulerRunning)
                {
                    _schedulerRunning = true;
                    NotifyThreadPoolOfPendingWork();
                }
            }
        }

        //Use the thread pool to get a new thread to process the tasks

        private void NotifyThreadPoolOfPendingWork()
        {
            Task.Run(() =>
            {
                // CurrentThreadId is refreshed each time a new worker starts.
                if (GetCurrentThreadIdFunc != null)
                    CurrentThreadId = GetCurrentThreadIdFunc.Invoke();
                _currentThreadIsProcessingItems = true;
                bool stopped = false;
                try
                {
                    while (true)
                    {
                        Task task;
                        lock (_tasks)
                            if (_tasks.Count == 0)
                            {
                                _schedulerRunning = false;
                                stopped = true;
                                break;
                            }
                            else
                            {
                                task = _tasks[0];
                                _tasks.RemoveAt(0);
                            }
                        try
                        {
                            // TryExecuteTask keeps a failing task's own exception inside that
                            // task, so the exception does not end this loop.
                            TryExecuteCustomTask(task);
                        }
                        catch (TimeoutException)
                        {
                            // Mutex not acquired in time: put the task back at the head to retry.
                            lock (_tasks) _tasks.Insert(0, task);
                        }
                    }
                }
                finally
                {
                    // The empty-list exit already cleared the flag under the lock. Any other exit
                    // clears it here so that a later QueueTask can start a worker.
                    if (!stopped) lock (_tasks) _schedulerRunning = false;
                    _currentThreadIsProcessingItems = false;
                }
            });
        }


        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Only the worker thread, marked by the thread-static flag, runs tasks inline. A
            // previously queued task is dequeued first so that it runs only once.
            if (!_currentThreadIsProcessingItems) return false;

            if (taskWasPreviouslyQueued)
                return TryDequeue(task) && TryExecuteTask(task);
            else
                return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (_tasks) return _tasks.Remove(task);
        }

        /// <summary>
        /// One, matching the single sequential worker.
        /// </summary>
        public sealed override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

        public bool AllowMutex { get; set; }

        public TaskScheduler AsScheduler()
        {
            return this;
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks) return _tasks.ToArray();
        }

        public void Restore()
        {

        }

        private bool TryExecuteCustomTask(Task task)
        {
            if (AllowMutex)
            {
                // A named mutex is shared by every process that opens that name, so task execution
                // is serialised across them. WaitOne gives up after 60000 ms.
                using (var mutex = new System.Threading.Mutex(false, "IxritecTaskSchedulerMutex"))
                {
                    bool useMutex;
                    try
                    {
                        useMutex = mutex.WaitOne(60000);
                    }
                    catch (System.Threading.AbandonedMutexException abandonedMutexException)
                    {
                        // An abandoned mutex counts as acquired, so the task still runs.
                        useMutex = true;
                        abandonedMutexException.Mutex?.ReleaseMutex();
                    }
                    if (useMutex)
                    {
                        try
                        {
                            return TryExecuteTask(task);
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                    else
                        throw new TimeoutException("TimeoutTaskSchedulerMutex");
                }
            }

            return TryExecuteTask(task);
        }
    }
}
