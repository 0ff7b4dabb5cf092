/*
 * Describes one scene in a monitoring response: its scene type, its sequence number, and the URLs
 * of its stitched photo and heat map.
 */
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class DirMonitoringScene
    {
        [DataMember]
        public int SceneTypeId { get; set; }

        [DataMember]
        public int SeqNo { get; set; }

        [DataMember]
        public string StitchedPhotoUrl { get; set; }

        [DataMember]
        public string HeatMapUrl { get; set; }
    }
}
