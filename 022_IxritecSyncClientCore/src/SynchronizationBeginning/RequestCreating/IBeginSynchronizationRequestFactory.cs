/*
 * Contract building a BeginSynchronizationRequest from SyncInfo and an optional session id.
 */
using System;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.SynchronizationBeginning.RequestCreating
{
    public interface IBeginSynchronizationRequestFactory
    {
        BeginSynchronizationRequest Create(SyncInfo syncInfo, Guid? sessionId);
    }
}
