/*
 * Upgrade request carrying a session id, one version entry per sync definition, and extra
 * parameters. A default instance holds Guid.Empty and null collections.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixritec.Sync.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public struct UpgradeSynchronizationRequest
    {
        [DataMember] public Guid SessionId { get; set; }
        [DataMember] public IEnumerable<UpgradeDefinition> UpgradeDefinitions { get; set; }
        [DataMember] public Dictionary<string, string> Parameters { get; set; }
    }
}
