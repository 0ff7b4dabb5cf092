/*
 * Describes one uploaded photo and can convert itself to XML text and back. Serialize writes the
 * instance with XmlSerializer, which ignores the DataContract attributes, so the text holds the
 * public properties under XmlSerializer's default element names rather than the contract
 * namespace. Deserialize reads text of that same form back into a new instance. The PhotoExtension
 * enum is also used by RemoveScenePhotoRequest.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DalleZo.Dir.Contract
{
    /// <summary>
    /// Jpeg is the zero value, so an unset extension reads as Jpeg.
    /// </summary>
    public enum PhotoExtension
    {
        Jpeg = 0,
        Jpg = 1,
    }

    [DataContract(Namespace = Definitions.Namespace)]
    public class UploadScenePhotoRequest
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
        public int MonitoringAnsId { get; set; }

        [DataMember]
        public int PhotoStitchX { get; set; }

        [DataMember]
        public int PhotoStitchY { get; set; }

        [DataMember]
        public PhotoExtension PhotoExtension { get; set; }

        public string Serialize()
        {
            // GetType() rather than typeof means an instance of a derived type is written with its
            // own root element.
            XmlSerializer xmlSerializer = new XmlSerializer(GetType());
            TextWriter textWriter = new StringWriter();
            xmlSerializer.Serialize(textWriter, this);
            return textWriter.ToString();
        }

        /// <summary>
        /// Expects the text that Serialize produces; null input makes StringReader throw, and
        /// malformed XML or a different root makes XmlSerializer throw InvalidOperationException.
        /// </summary>
        public static UploadScenePhotoRequest Deserialize(string uploadScenePhotoRequest)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(UploadScenePhotoRequest));
            TextReader textReader = new StringReader(uploadScenePhotoRequest);
            return (UploadScenePhotoRequest)xmlSerializer.Deserialize(textReader);
        }
    }
}
