/*
 * Version state that the client reports for one sync definition in an upgrade request.
 */
using System.Runtime.Serialization;

namespace Ixritec.Sync.Contract
{
    public class UpgradeDefinition
    {
        [DataMember] public string SyncDefinition { get; set; }
        /// <summary>
        /// Non-nullable ints, so unset values read as 0.
        /// </summary>
        [DataMember] public int FeDbVersion { get; set; }
        [DataMember] public int BugFixVersion { get; set; }
    }
}
