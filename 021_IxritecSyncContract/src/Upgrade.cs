/*
 * One upgrade entry sent by the server: a script, a check script and optional database version
 * numbers, associated with a sync definition name.
 */
using System.Runtime.Serialization;

namespace Ixritec.Sync.Contract
{
    public class Upgrade
    {
        [DataMember] public string SyncDefinition { get; set; }
        [DataMember] public string Script { get; set; }
        [DataMember] public string CheckScript { get; set; }
        /// <summary>
        /// Both version numbers are nullable and may be absent.
        /// </summary>
        [DataMember] public int? DbVersion { get; set; }
        [DataMember] public int? DbBugFixVersion { get; set; }
    }
}
