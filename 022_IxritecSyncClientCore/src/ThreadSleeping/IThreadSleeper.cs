/*
 * Contract with a millisecond sleep and a separate Cancel call.
 */
namespace Ixritec.Sync.Client.Core.ThreadSleeping
{
    public interface IThreadSleeper
    {
        void Sleep(int millisecondsDelay);
        void Cancel();
    }
}
