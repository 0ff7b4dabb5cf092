/*
 * Outcome record with session, definition and answer ids, a status flag and errors.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Dir
{
    public class DirResult
    {
        internal Guid SessionId { get; set; }
        internal int MonitoringDefinitionId { get; set; }
        /// <summary>
        /// The only member visible outside this assembly.
        /// </summary>
        public int MonitoringAnswerId { get; set; }

        internal bool Status { get; set; }
        internal IEnumerable<DirResultError> Errors { get; set; }
    }
}
