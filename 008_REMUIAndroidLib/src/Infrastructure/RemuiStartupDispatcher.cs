/*
 * Runs asynchronous actions one at a time through a single shared instance. ExecuteAsync waits on
 * a one-slot semaphore before invoking the delegate and releases it in a finally block, so a
 * throwing action still frees the slot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace REMUI.Android.Lib.Infrastructure
{
    public class RemuiStartupDispatcher
    {
        private static RemuiStartupDispatcher? _instance;

        private readonly SemaphoreSlim _dispatchSemaphore = new SemaphoreSlim(1);

        private RemuiStartupDispatcher() { }

        public static RemuiStartupDispatcher Instance
        {
            get
            {
                if (_instance == null)
                {
                    // If two threads race here, each may build an instance, but CompareExchange
                    // stores only the first, so every caller returns the same object.
                    Interlocked.CompareExchange(ref _instance, new RemuiStartupDispatcher(), null);
                }
                return _instance;
            }
        }

        public async Task ExecuteAsync(Func<CancellationToken, Task> action,
            CancellationToken cancellationToken = default)
        {
            await _dispatchSemaphore.WaitAsync(cancellationToken);
            try
            {
                await action.Invoke(cancellationToken);
            }
            finally
            {
                _dispatchSemaphore.Release();
            }
        }
    }
}
