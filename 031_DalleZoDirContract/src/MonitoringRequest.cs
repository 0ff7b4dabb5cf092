/*
 * Asks for a session's monitoring data, naming the user session and the session by Guid, the
 * monitoring definition and answer ids, and a timestamp.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class MonitoringRequest
    {
        [DataMember]
        public Guid UserSessionId { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public int MonitoringDefId { get; set; }

        [DataMember]
        public int MonitoringAnsId { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }
    }

}
