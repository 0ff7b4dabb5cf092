/*
 * Builds a begin request from the user, mode, definition and parameters in SyncInfo plus the given
 * session id. A null session id passes through unchanged.
 */
using System;
using Ixritec.Sync.Client.Core;
using Ixritec.Sync.Client.Core.SynchronizationBeginning.RequestCreating;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.SynchronizationBeginning.RequestCreating
{
    public class BeginSynchronizationRequestFactory : IBeginSynchronizationRequestFactory
    {
        public BeginSynchronizationRequest Create(SyncInfo syncInfo, Guid? sessionId)
        {
            return new BeginSynchronizationRequest()
            {
                UserId = syncInfo.UserId,
                SyncMode = syncInfo.SyncMode,
                SyncDefinition = syncInfo.SyncDefinition,
                Parameters = syncInfo.Parameters,
                SessionId = sessionId
            };
        }
    }
}
