/*
 * Identifies one scene photo by monitoring answer id, scene type id and monitoring answer scene
 * id, the same three values that the photo page route takes.
 */
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class PhotoUrlInfoRequest
    {
        [DataMember]
        public int MonitoringAnswerId { get; set; }

        [DataMember]
        public int SceneTypeId { get; set; }

        [DataMember]
        public int MonitoringAnswerSceneId { get; set; }
    }
}
