/*
 * Reply wrapping the upgrade entries; a default instance holds a null Upgrades sequence.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixritec.Sync.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public struct UpgradeResponse
    {
        [DataMember] public IEnumerable<Upgrade> Upgrades { get; set; }
    }
}
