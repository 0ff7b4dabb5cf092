/*
 * Raised by CustomTaskScheduler.Schedule when scheduling is off and ThrowIfNotAllowed is true.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.AyncSupport
{
    public class CustomTaskSchedulerDisabledException : Exception
    {
        internal CustomTaskSchedulerDisabledException()
        {

        }

    }
}
