/*
 * Lets callers post an action to the application's synchronization context.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.AppSynchronizationContext
{
    public interface IApplicationSynchronizationContext
    {
        void Post(Action postAction);
    }
}
