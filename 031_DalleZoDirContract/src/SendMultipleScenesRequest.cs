/*
 * Sends several scenes of a session in one request. It has the same fields as SendMetaDataRequest
 * except that the single stitched photo name and photo list become a list of DirSceneMetaData.
 * Each entry in that list has its own session id, stitched photo name and photos.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using DalleZo.Dir.Contract.Enums;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class SendMultipleScenesRequest
    {
        [DataMember]
        public Guid UserSessionId { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public int SceneTypeId { get; set; }

        /// <summary>
        /// One StitchType and one SceneTypeId apply to every scene in ScenesMetaData, since the
        /// entries carry neither.
        /// </summary>
        [DataMember]
        public StitchType StitchType { get; set; }

        [DataMember]
        public IEnumerable<DirSceneMetaData> ScenesMetaData { get; set; }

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
