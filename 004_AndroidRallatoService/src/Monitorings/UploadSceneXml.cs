/*
 * Reads a SceneInfo XML document for a single scene, giving its scene type, monitoring definition
 * and answer ids, customer id and photo list. The constructor parses the text once and keeps the
 * root, and each getter reads from it on demand. The file also declares UploadScenePhoto, which
 * pairs an UploadScenePhotoRequest with the path of the file it refers to.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService.Monitorings
{
    /// <summary>
    /// Pairs a photo upload request with the local path of its file.
    /// </summary>
    public struct UploadScenePhoto
    {
        internal UploadScenePhotoRequest UploadScenePhotoRequest { get; set; }
        internal string FilePath { get; set; }
    }

    internal class UploadSceneXml
    {
        internal const string ElementSceneInfo = "SceneInfo";
        internal const string ElementImages = "Images";
        internal const string ElementImage = "Image";
        internal const string AttributePhotoId = "PhotoId";
        internal const string AttributeSceneId = "SceneId";       
        private const string ElementSceneTypeId = "SceneTypeId";
        private const string ElementMonitoringDefinitionId = "MonitoringDefinitionId";
        private const string ElementMonitoringAnswerId = "MonitoringAnswerId";
        private const string ElementFilePath = "FilePath";
        private const string ElementStitchX = "StitchX";
        private const string ElementStitchY = "StitchY";
        private const string ElementCustomerId = "CustomerId";

        private readonly XmlReader _xmlReader;
        private readonly XElement _mainElement;

        internal UploadSceneXml(string xmlText)
        {
            // The XmlReader is given the expected root name SceneInfo.
            _xmlReader = new XmlReader(xmlText, ElementSceneInfo);
            _mainElement = _xmlReader.GetMainElement();
        }

        /// <summary>
        /// The id getters return null as the reader does, leaving callers to decide whether an id
        /// is required.
        /// </summary>
        internal int? GetSceneTypeId()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementSceneTypeId);
            return _xmlReader.GetElementIntValue(element);
        }

        internal int? GetMonitoringDefinitionId()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementMonitoringDefinitionId);
            return _xmlReader.GetElementIntValue(element);
        }

        internal int? GetMonitoringAnswerId()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementMonitoringAnswerId);
            return _xmlReader.GetElementIntValue(element);
        }

        internal int? GetCustomerId()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementCustomerId);
            return _xmlReader.GetElementIntValue(element);
        }

        /// <summary>
        /// Reads each Image under Images; as in the Monitoring reader, an image without a FilePath
        /// or either stitch coordinate is skipped.
        /// </summary>
        internal List<ScenePhoto> GetScenePhoto()
        {
            List<ScenePhoto> scenePhotos = new List<ScenePhoto>();
            XElement imagesElement = _xmlReader.GetElement(_mainElement, ElementImages);
            List<XElement> imageElements = _xmlReader.GetElements(imagesElement, ElementImage);

            foreach (XElement item in imageElements)
            {
                string photoId = _xmlReader.GetAttributeStringValue(item, AttributePhotoId);
                XElement photoFilePath = _xmlReader.GetElement(item, ElementFilePath);
                XElement photoStitchX = _xmlReader.GetElement(item, ElementStitchX);
                XElement photoStitchY = _xmlReader.GetElement(item, ElementStitchY);
                string filePath = _xmlReader.GetElementStringValue(photoFilePath);
                int? stitchX = _xmlReader.GetElementIntValue(photoStitchX);
                int? stitchY = _xmlReader.GetElementIntValue(photoStitchY);

                if (filePath != null && stitchX.HasValue && stitchY.HasValue)
                {
                    // IsCropped is not read from this XML, so it keeps its default in each
                    // ScenePhoto.
                    ScenePhoto scenePhoto = new ScenePhoto
                    {
                        PhotoId = new Guid(photoId),
                        FilePath = filePath,
                        StitchX = stitchX.Value,
                        StitchY = stitchY.Value
                    };

                    scenePhotos.Add(scenePhoto);
                }
            }

            return scenePhotos;
        }
    }
}
