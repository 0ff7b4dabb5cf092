using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing
{
    /// <summary>
    /// PricingWaiting class controls the waiting process of all pricing tasks
    /// </summary>
    class PricingWaiting
    {
        private readonly List<Task> _pricingTasks;

        internal PricingWaiting()
        {
            _pricingTasks = new List<Task>();
        }

        internal void AddTask(Task task)
        {
            lock (_pricingTasks)
            {
                _pricingTasks.Add(task);
            }
        }

        /// <summary>
        /// A snapshot is taken under the lock so that waiting does not hold it. Each round waits at
        /// most 60 s, and the snapshot tasks are then removed whether they finished or not.
        /// </summary>
        internal void WaitAllOperations()
        {
            List<Task> runningTask;
            lock (_pricingTasks)
            {
                runningTask = _pricingTasks.ToList();
            }
            // If any task faulted, Wait throws AggregateException; the snapshot tasks are still
            // removed from the list.
            bool wait;
            try
            {
                Task.WhenAll(runningTask).Wait(60000);
            }
            finally
            {
                lock (_pricingTasks)
                {
                    foreach (var task in runningTask)
                    {
                        _pricingTasks.Remove(task);
                    }

                    wait = _pricingTasks.Any();
                }
            }

            // This repeats while tasks were added during the wait, so it returns only once a round
            // ends with the list empty.
            if (wait)
            {
                //new tasks can be added in the meantime
                WaitAllOperations();
            }
        }

        /// <summary>
        /// Only tasks that are not yet completed count. Completed tasks still in the list do not.
        /// </summary>
        internal bool ExistSomeUncompletedTask()
        {
            lock (_pricingTasks)
            {
                return _pricingTasks.Exists(x => !x.IsCompleted);
            }
        }
    }
}
