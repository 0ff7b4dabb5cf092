/*
 * Identifies a photo to remove by user session, session, scene and photo Guids plus its extension,
 * using the PhotoExtension enum declared beside UploadScenePhotoRequest.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class RemoveScenePhotoRequest
    {
        [DataMember]
        public Guid UserSessionId { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public Guid SceneId { get; set; }

        [DataMember]
        public Guid PhotoId { get; set; }

        [DataMember]
        public PhotoExtension PhotoExtension { get; set; }
    }

}
