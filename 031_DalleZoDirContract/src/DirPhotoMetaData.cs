/*
 * Metadata for a single photo: its Guid, file name, X and Y stitch position, and whether it is
 * cropped; scene metadata and SendMetaDataRequest carry lists of these.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class DirPhotoMetaData
    {
        [DataMember]
        public Guid PhotoId { get; set; }

        [DataMember]
        public string PhotoName { get; set; }

        [DataMember]
        public int PhotoStitchX { get; set; }

        [DataMember]
        public int PhotoStitchY { get; set; }

        [DataMember]
        public bool IsCropped { get; set; }
    }
}
