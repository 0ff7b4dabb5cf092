/*
 * Contract for building a URI from a server address, a session id and a SyncResultType.
 */
using System;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.SynchronizationEnding.UriCreating
{
    public interface IAckUriCreator
    {
        string Create(string serverUri, Guid sessionId, SyncResultType syncResultType);
    }
}
