/*
 * Immutable pair of a session id and the intermediate recognition text saved for it.
 */
using System;

namespace Ixritec.ApplicationLayer.Dir.IntermediateResults
{
    internal class IntermediateResult
    {
        internal IntermediateResult(Guid sessionId, string data)
        {
            SessionId = sessionId;
            Data = data;
        }

        internal Guid SessionId { get; }
        internal string Data { get; }
    }
}
