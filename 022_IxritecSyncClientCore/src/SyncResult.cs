/*
 * Immutable outcome of a sync run: a return code, an optional session id, and optional details and
 * network exception, which default to null.
 */
using System;
using DalleZo.Core.Implementations.NetworkCommunication;

namespace Ixritec.Sync.Client.Core
{
    public class SyncResult
    {
        public SyncResult(int returnCode, Guid? sessionId,
            string returnCodeDetails = null, NetworkCommunicationException networkCommunicationException = null)
        {
            ReturnCode = returnCode;
            SessionId = sessionId;
            ReturnCodeDetails = returnCodeDetails;
            NetworkCommunicationException = networkCommunicationException;
        }

        public int ReturnCode { get; private set; }
        public Guid? SessionId { get; private set; }
        public string ReturnCodeDetails { get; private set; }
        public NetworkCommunicationException NetworkCommunicationException { get; private set; }
    }
}
