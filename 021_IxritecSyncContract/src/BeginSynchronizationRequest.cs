/*
 * Client message that opens a synchronization session. It carries the user, the mode, the sync
 * definition name and free-form key/value parameters, and it is serialized under the shared
 * contract namespace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixritec.Sync.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public struct BeginSynchronizationRequest
    {
        /// <summary>
        /// Nullable, unlike the non-nullable SessionId in the response.
        /// </summary>
        [DataMember] public Guid? SessionId { get; set; }

        [DataMember] public string UserId { get; set; }

        [DataMember] public SyncMode SyncMode { get; set; }

        [DataMember] public string SyncDefinition { get; set; }

        [DataMember] public Dictionary<string, string> Parameters { get; set; }
    }
}
