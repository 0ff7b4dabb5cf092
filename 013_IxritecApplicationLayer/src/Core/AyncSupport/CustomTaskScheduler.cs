/*
 * Static gate in front of a replaceable scheduler engine. Schedule starts an action on the
 * engine's TaskScheduler only while scheduling is allowed. Otherwise it throws
 * CustomTaskSchedulerDisabledException or returns an already completed task, depending on
 * ThrowIfNotAllowed. The thread-id and mutex settings live on the current engine, so they do not
 * carry over when SchedulerEngine is replaced.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Core.AyncSupport
{
    public static class CustomTaskScheduler
    {
        private static ITaskSchedulerEngine _schedulerEngine = new CustomTaskSchedulerEngine();

        private static readonly object _lock = new object();
        private static bool _allowScheduleTasks = true;


        internal static ITaskSchedulerEngine SchedulerEngine { get => _schedulerEngine; set => _schedulerEngine = value; }
        /// <summary>
        /// Shares _lock with Schedule, so the gate check and the task start there cannot interleave
        /// with a change to the gate.
        /// </summary>
        internal static bool AllowScheduleTasks { get { lock (_lock) return _allowScheduleTasks; } set { lock (_lock) _allowScheduleTasks = value; } }
        internal static Func<int> GetCurrentThreadIdFunc { get => _schedulerEngine.GetCurrentThreadIdFunc; set => _schedulerEngine.GetCurrentThreadIdFunc = value; }
        internal static int CurrentThreadId => _schedulerEngine.CurrentThreadId;
        internal static bool AllowMutex { get => _schedulerEngine.AllowMutex; set => _schedulerEngine.AllowMutex = value; }
        internal static bool ThrowIfNotAllowed { get; set; }


        /// <summary>
        /// Starts the action, then sets the gate to allowSchedulingTasks. Passing false lets this
        /// one task through but refuses every later call until AllowScheduleTasks is set true
        /// again. The lock is re-entrant, so the nested property locks do not block.
        /// </summary>
        public static Task Schedule(Action action, bool allowSchedulingTasks)
        {
            Task task;
            lock (_lock)
                if (AllowScheduleTasks)
                {
                    task = Task.Factory.StartNew(action, System.Threading.CancellationToken.None, TaskCreationOptions.None, _schedulerEngine.AsScheduler());
                    AllowScheduleTasks = allowSchedulingTasks;
                }
                else if (ThrowIfNotAllowed)
                    throw new CustomTaskSchedulerDisabledException();
                else
                    task = Task.FromResult(true);
            return task;
        }

        public static Task Schedule(Action action)
        {
            lock (_lock)
                if (AllowScheduleTasks)
                    return Task.Factory.StartNew(action, System.Threading.CancellationToken.None, TaskCreationOptions.None, _schedulerEngine.AsScheduler());
                else if (ThrowIfNotAllowed)
                    throw new CustomTaskSchedulerDisabledException();
                else
                    return Task.FromResult(true);
        }

        public static void Restore()
        {
            _schedulerEngine.Restore();
        }
    }
}
