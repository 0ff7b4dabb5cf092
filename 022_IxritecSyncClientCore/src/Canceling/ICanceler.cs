/*
 * Contract for cancelling the session named by a session id and a SyncInfo.
 */
using System;

namespace Ixritec.Sync.Client.Core.Canceling
{
    public interface ICanceler
    {
        void Cancel(Guid sessionId, SyncInfo syncInfo);
    }
}
