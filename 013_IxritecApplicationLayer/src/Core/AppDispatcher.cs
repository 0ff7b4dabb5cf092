/*
 * Runs a delegate through CustomTaskScheduler and blocks the calling thread until it finishes. A
 * run that takes longer than one minute becomes an exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core
{
    // In bl used under IoC container, do not delete
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispatcher does not need to implement Idispose pattern")]
    internal class AppDispatcher : IDispatcher
    {
        public void Dispatch(Action action)
        {
            if (action != null)
            {
                Task task = CustomTaskScheduler.Schedule(action);
                // Waits at most 60 * 1000 = 60000 ms. If the action threw, Task.Wait rethrows that
                // error wrapped in an AggregateException.
                task.Wait(60 * 1000);
                if (!task.IsCompleted)
                {
                    string taskInfo = string.Empty;
                    // Only the test scheduler engine can describe the tasks still pending; with
                    // any other engine the message carries an empty task info.
                    if (CustomTaskScheduler.SchedulerEngine is TestTaskSchedulerEngine)
                    {
                        taskInfo = ((TestTaskSchedulerEngine)CustomTaskScheduler.SchedulerEngine).GetTasksInfo();
                    }

                    throw new Exception("Bl AppDispatcher action is not completed. TaskInfo:" + taskInfo);
                }
            }
        }
    }
}
