/*
 * Contract for a scheduler engine. It has a settable function and a settable value for the current
 * thread id, a mutex toggle and a Restore method, and it can be converted to a TaskScheduler.
 */
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using Ixritec.BusinessLayer;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer
{
    public interface ITaskSchedulerEngine
    {
        Func<int> GetCurrentThreadIdFunc { get; set; }

        int CurrentThreadId { get; set; }

        void Restore();

        bool AllowMutex { get; set; }

        TaskScheduler AsScheduler();
    }
}
