/*
 * Groups a session Guid, a stitched photo name and the per-photo metadata of one scene;
 * SendMultipleScenesRequest carries a list of these.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class DirSceneMetaData
    {
        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public string StitchedPhotoName { get; set; }

        [DataMember]
        public IEnumerable<DirPhotoMetaData> Photos { get; set; }
    }
}
