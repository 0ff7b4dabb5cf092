/*
 * Adapts a SynchronizationContext to a parameterless Post. Each action is wrapped in a callback
 * that ignores the state argument and is handed to the wrapped context, which decides where and
 * when it runs.
 */
using System;
using System.Threading;

namespace Ixritec.ApplicationLayer.Core.AppSynchronizationContext
{
    internal class ApplicationSynchronizationContext : IApplicationSynchronizationContext
    {
        private readonly SynchronizationContext _synchronizationContext;

        internal ApplicationSynchronizationContext(SynchronizationContext synchronizationContext)
        {
            this._synchronizationContext = synchronizationContext;
        }

        public void Post(Action postAction)
        {
            _synchronizationContext.Post(obj => postAction.Invoke(), null);
        }
    }
}
