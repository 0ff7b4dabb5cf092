/*
 * Carries a session's front-end stitching result: the photo width and height in whole numbers, the
 * merged recognized locations packed into one string, and an error text.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class RirFrontendStitchData
    {
        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public Guid UserSessionId { get; set; }

        [DataMember]
        public int PhotoWidth { get; set; }

        [DataMember]
        public int PhotoHeight { get; set; }

        [DataMember]
        public string MergedRecognizedLocations { get; set; }

        [DataMember]
        public string Error { get; set; }
    }
}
