/*
 * Server reply to a begin request: whether a session was created and its id, or an authentication
 * error, a parallel-connection limit, the queue position and a retry time.
 */
using System;
using System.Runtime.Serialization;

namespace Ixritec.Sync.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public struct BeginSynchronizationResponse
    {
        [DataMember] public bool WasSessionCreated { get; set; }
        [DataMember] public bool TooManyParalelConnections { get; set; }
        /// <summary>
        /// Non-nullable, so it reads as Guid.Empty when no session was created.
        /// </summary>
        [DataMember] public Guid SessionId { get; set; }
        [DataMember] public string AuthenticationError { get; set; }
        /// <summary>
        /// Both counts are nullable and stay null when the server omits them.
        /// </summary>
        [DataMember] public int? NumberOfWaitingUsersInQueue { get; set; }
        [DataMember] public int? RetryTime { get; set; }
    }
}
