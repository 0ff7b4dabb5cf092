/*
 * Contract starting a session from SyncInfo and an optional session id, and returning a
 * BeginSynchronizationResponse.
 */
using System;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.SynchronizationBeginning
{
    public interface ISynchronizationInitiator
    {
        BeginSynchronizationResponse Initiate(SyncInfo syncInfo, Guid? sessionId);
    }
}
