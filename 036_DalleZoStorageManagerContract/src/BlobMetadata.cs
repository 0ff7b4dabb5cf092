/*
 * Serializable data contract describing one stored blob by its name and size in bytes.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.StorageManager.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class BlobMetadata
    {
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public Int64 Size { get; set; }
    }
}
