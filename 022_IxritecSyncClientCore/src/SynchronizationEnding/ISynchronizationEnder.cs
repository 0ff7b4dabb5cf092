/*
 * Contract for ending a session, given as a string id, with a SyncResultType.
 */
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.SynchronizationEnding
{
    public interface ISynchronizationEnder
    {
        void End(string sessionId, SyncInfo syncInfo, SyncResultType syncResultType);
    }
}
