/*
 * Describes one scene of a session: the scene Guid and type, its sequence number and a photo
 * count. These travel with the monitoring definition and answer ids, customer id and a timestamp.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class SendSceneInfoRequest
    {
        [DataMember]
        public Guid UserSessionId { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public Guid SceneId { get; set; }

        [DataMember]
        public int SceneTypeId { get; set; }

        [DataMember]
        public int MonitoringAnsId { get; set; }

        [DataMember]
        public int MonitoringDefId { get; set; }

        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// SeqNo and NumberOfPhoto are plain ints; nothing here checks their range or that they
        /// agree with other requests.
        /// </summary>
        [DataMember]
        public int SeqNo { get; set; }

        [DataMember]
        public int NumberOfPhoto { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }
    }

}
