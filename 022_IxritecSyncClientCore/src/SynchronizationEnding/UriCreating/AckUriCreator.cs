/*
 * Builds the end URI. The Guid is formatted in its default hyphenated form and the enum as its
 * member name.
 */
using System;
using Ixritec.Sync.Client.Core.SynchronizationEnding.UriCreating;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.SynchronizationEnding.UriCreating
{
    public class AckUriCreator : IAckUriCreator
    {
        public string Create(string serverUri, Guid sessionId, SyncResultType syncResultType)
        {
            return serverUri.TrimEnd('/') + "/EndSynchronization?sessionId=" + sessionId + "&syncResultType=" + syncResultType;
        }
    }
}
