/*
 * Sends the metadata of one scene in a session: its scene type, how it was stitched, the stitched
 * photo name and the per-photo metadata. Alongside these go the monitoring definition and answer
 * ids, customer, device, a timestamp and the session's products.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using DalleZo.Dir.Contract.Enums;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class SendMetaDataRequest
    {
        [DataMember]
        public Guid UserSessionId { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public int SceneTypeId { get; set; }

        /// <summary>
        /// If this member is absent when the request is read, the value stays at the enum's zero,
        /// ServerSideStitch.
        /// </summary>
        [DataMember]
        public StitchType StitchType { get; set; }

        [DataMember]
        public string StitchedPhotoName { get; set; }

        [DataMember]
        public IEnumerable<DirPhotoMetaData> Photos { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public int MonitoringDefId { get; set; }

        [DataMember]
        public int MonitoringAnsId { get; set; }

        [DataMember]
        public int CustomerId { get; set; }

        [DataMember]
        public IEnumerable<DirSessionProduct> Products { get; set; }

        [DataMember]
        public int DeviceId { get; set; }
    }
}
