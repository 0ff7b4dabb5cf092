/*
 * Pairs a session id with its stored text; only code in the same assembly can create one.
 */
using System;

namespace DalleZo.AndroidServices.Core.IntermediateResults
{
    public class IntermediateResult
    {
        internal IntermediateResult(Guid sessionId, string data)
        {
            SessionId = sessionId;
            Data = data;
        }

        public Guid SessionId { get; }
        public string Data { get; }
    }
}
