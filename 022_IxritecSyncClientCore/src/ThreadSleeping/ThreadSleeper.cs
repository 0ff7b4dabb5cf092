/*
 * Blocks the caller for a given time. Cancel, called from another thread, ends the wait early.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixritec.Sync.Client.Core.ThreadSleeping;

namespace Ixritec.Sync.Client.Core.ThreadSleeping
{
    public class ThreadSleeper : IThreadSleeper
    {
        private CancellationTokenSource cancellationTokenSource;

        public void Sleep(int millisecondsDelay)
        {
            // A fresh source on each Sleep means a Cancel made before this call does not cut it
            // short.
            cancellationTokenSource = new CancellationTokenSource();
            // When cancelled, Wait throws an AggregateException wrapping the task's cancellation.
            Task.Delay(millisecondsDelay, cancellationTokenSource.Token).Wait();
        }

        public void Cancel()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
        }
    }
}
