/*
 * Pairs a session id with stitched frontend data; the internal constructor sets both once and they
 * are read-only afterwards.
 */
using System;
using DalleZo.Dir.Contract;

namespace Ixritec.ApplicationLayer.Dir.IntermediateResults
{
    class MergedIntermediateResult
    {
        internal MergedIntermediateResult(Guid sessionId, RirFrontendStitchData data)
        {
            SessionId = sessionId;
            Data = data;
        }

        internal Guid SessionId { get; }
        internal DalleZo.Dir.Contract.RirFrontendStitchData Data { get; }
    }
}
