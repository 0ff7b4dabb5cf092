/*
 * Reads a Monitoring XML document describing an upload: session attributes, ids, stitch mode,
 * scenes with their photos, and products. Two shapes are accepted. With a Scenes element, each
 * Scene child holds its own SceneId and Images; without one, the root itself is read as the only
 * scene and the MonitoringSessionId attribute becomes its id. The readers build Scene, ScenePhoto
 * and StitchedPhoto objects that UploadMetaData turns into blob and request objects. Every getter
 * reads again from the root element that the constructor keeps.
 */
using System;
using System.Xml.Linq;
using DalleZo.Dir.Contract.Enums;
using DalleZo.Dir.Contract;
using System.Collections.Generic;

namespace AndroidRallatoService.Monitorings
{
    internal class UploadMetaDataXml
    {
        internal const string ElementMonitoring = "Monitoring";
        internal const string AttributeMonitoringSessionId = "MonitoringSessionId";
        internal const string AttributeTotalPhotos = "TotalPhotos";
        internal const string AttributeSessionTimeStamp = "SessionTimeStamp";
        internal const string ElementMonitoringAnswerId = "MonitoringAnswerId";
        private const string ElementMonitoringDefinitionId = "MonitoringDefinitionId";
        private const string ElementCustomerId = "CustomerId";
        
        private const string ElementProducts = "Products";
        private const string ElementProduct = "Product";
        private const string ElementProductId = "ProductId";
        private const string ElementIsListed = "IsListed";
        private const string ElementExtending = "Extending";

        internal const string ElementImages = "Images";
        internal const string ElementImage = "Image";
        internal const string ElementStitchedImage = "StitchedImage";
        internal const string AttributePhotoId = "PhotoId";
        private const string ElementSceneTypeId = "SceneTypeId";
        private const string ElementFilePath = "FilePath";
        private const string ElementStitchX = "StitchX";
        private const string ElementStitchY = "StitchY";
        private const string ElementStitchMode = "StitchMode";

        internal const string SessionId = "SessionId";
        internal const string ElementScenes = "Scenes";
        internal const string ElementScene = "Scene";
        internal const string ElementSceneId = "SceneId";
        private const string ElementIsCropped = "IsCropped";
        private const string MobileStitchMode = "Mobile";

        private readonly XmlReader _xmlReader;
        private readonly XElement _mainElement;

        internal UploadMetaDataXml(string xmlText)
        {
            // The XmlReader is given the expected root name Monitoring.
            _xmlReader = new XmlReader(xmlText, ElementMonitoring);
            _mainElement = _xmlReader.GetMainElement();
        }

        /// <summary>
        /// The MonitoringSessionId attribute must hold a GUID, or the Guid constructor throws.
        /// </summary>
        internal Guid MonitoringSessionId() =>
            new Guid(_xmlReader.GetAttributeStringValue(_mainElement, AttributeMonitoringSessionId));

        /// <summary>
        /// Nullable here; callers that use .Value throw when the attribute does not read as an
        /// integer.
        /// </summary>
        internal int? TotalPhotos() =>
            _xmlReader.GetAttributeIntValue(_mainElement, AttributeTotalPhotos);

        internal int? GetSceneTypeId()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementSceneTypeId);
            return _xmlReader.GetElementIntValue(element);
        }

        /// <summary>
        /// Without a StitchMode element, the presence of Scenes alone decides the type: Scenes
        /// present means FrontendSideStitch, absent means ServerSideStitch. An explicit StitchMode
        /// overrides this and matches "Mobile" case-insensitively, so any other value, such as
        /// "mobile2", means ServerSideStitch.
        /// </summary>
        internal StitchType GetStitchType()
        {
            XElement stitchmode = _xmlReader.GetElement(_mainElement, ElementStitchMode);
            StitchType result = _xmlReader.GetElement(_mainElement, ElementScenes) == null ? StitchType.ServerSideStitch : StitchType.FrontendSideStitch;

            if (stitchmode != null)
            {
                result = _xmlReader.GetElementStringValue(stitchmode).Equals(MobileStitchMode, StringComparison.InvariantCultureIgnoreCase)
                    ? StitchType.FrontendSideStitch
                    : StitchType.ServerSideStitch;
            }

            return result;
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
        /// The result is always UTC, with the current time as the fallback; text without an offset
        /// is treated as local before conversion.
        /// </summary>
        internal DateTime GetTimeStamp()
        {
            DateTime ret = DateTime.UtcNow;
            string timeStamp = _xmlReader.GetAttributeStringValue(_mainElement, AttributeSessionTimeStamp);
            if (!string.IsNullOrEmpty(timeStamp))
            {
                if (DateTime.TryParse(timeStamp, out DateTime localTime))
                {
                    ret = localTime.ToUniversalTime();
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns one Scene per Scene element, or exactly one Scene when the Scenes element is
        /// absent.
        /// </summary>
        internal List<Scene> GetScenes()
        {
            List<Scene> scenes = new List<Scene>();
            var scenesElement = _xmlReader.GetElement(_mainElement, ElementScenes);
            List<XElement> scenesImageElement;

            if(scenesElement != null)
            {
                scenesImageElement = _xmlReader.GetElements(scenesElement, ElementScene);
            }
            else
            {
                // Without Scenes, the root element stands in as the single scene, so its own
                // Images element is read.
                scenesImageElement = new List<XElement>();
                scenesImageElement.Add(_mainElement);
            }

            foreach (XElement oneSceneElement in scenesImageElement)
            {
                XElement imagesElement = _xmlReader.GetElement(oneSceneElement, ElementImages);
                // In that single-scene case the session id doubles as the scene id; otherwise each
                // Scene must carry a SceneId GUID.
                var sceneId = scenesElement == null ? MonitoringSessionId() : GetSceneId(oneSceneElement);

                List<XElement> imageElements = _xmlReader.GetElements(imagesElement, ElementImage);
                // The stitched image is optional, and ReadStitchedPhotoElement returns null
                // without it.
                XElement stitchedImageElement = _xmlReader.GetElement(imagesElement, ElementStitchedImage);

                List<ScenePhoto> photos = ReadScenePhotos(imageElements);
                StitchedPhoto stitchedPhoto = ReadStitchedPhotoElement(stitchedImageElement);
                scenes.Add(new Scene 
                { 
                    Photos = photos, 
                    SceneId = sceneId, 
                    StitchedPhoto = stitchedPhoto
                });
            }

            return scenes;
        }

        /// <summary>
        /// A photo is kept only when it has a FilePath and both StitchX and StitchY as integers;
        /// any other image is dropped silently.
        /// </summary>
        private List<ScenePhoto> ReadScenePhotos(List<XElement> imagesElements)
        {
            List<ScenePhoto> scenePhotos = new List<ScenePhoto>();
            foreach (XElement item in imagesElements)
            {
                string photoId = _xmlReader.GetAttributeStringValue(item, AttributePhotoId);
                XElement photoFilePath = _xmlReader.GetElement(item, ElementFilePath);
                XElement photoStitchX = _xmlReader.GetElement(item, ElementStitchX);
                XElement photoStitchY = _xmlReader.GetElement(item, ElementStitchY);
                XElement isCropped = _xmlReader.GetElement(item, ElementIsCropped);
                string filePath = _xmlReader.GetElementStringValue(photoFilePath);
                int? stitchX = _xmlReader.GetElementIntValue(photoStitchX);
                int? stitchY = _xmlReader.GetElementIntValue(photoStitchY);
                bool bIsCropped = false;

                // IsCropped goes through bool.TryParse, so "true" or "True" give true while "1" or
                // a missing element give false.
                if (isCropped != null && bool.TryParse(_xmlReader.GetElementStringValue(isCropped), out bool res))
                {
                    bIsCropped = res;
                }

                if (filePath != null && stitchX.HasValue && stitchY.HasValue)
                {
                    ScenePhoto scenePhoto = new ScenePhoto
                    {
                        PhotoId = new Guid(photoId),
                        FilePath = filePath,
                        StitchX = stitchX.Value,
                        StitchY = stitchY.Value,
                        IsCropped = bIsCropped
                    };

                    scenePhotos.Add(scenePhoto);
                }
            }

            return scenePhotos;
        }

        /// <summary>
        /// Returns null when the element is absent or has no FilePath; otherwise PhotoId must be a
        /// valid GUID.
        /// </summary>
        private StitchedPhoto ReadStitchedPhotoElement(XElement stitchedImageElement)
        {
            StitchedPhoto stitchedPhoto = null;

            if (stitchedImageElement != null)
            {
                string photoId = _xmlReader.GetAttributeStringValue(stitchedImageElement, AttributePhotoId);
                XElement photoFilePath = _xmlReader.GetElement(stitchedImageElement, ElementFilePath);
                string filePath = _xmlReader.GetElementStringValue(photoFilePath);

                if (filePath != null)
                {
                    stitchedPhoto = new StitchedPhoto
                    {
                        PhotoId = new Guid(photoId),
                        FilePath = filePath
                    };
                }
            }

            return stitchedPhoto;
        }

        /// <summary>
        /// Applies the same product rules as the session reader: ProductId and IsListed are both
        /// required, and only the value 1 counts as true.
        /// </summary>
        internal List<DirSessionProduct> GetRallatoSessionProducts()
        {
            List<DirSessionProduct> ret = new List<DirSessionProduct>();

            XElement productsEement = _xmlReader.GetElement(_mainElement, ElementProducts);
            List<XElement> productsMonElements = _xmlReader.GetElements(productsEement, ElementProduct);
            foreach (XElement item in productsMonElements)
            {
                XElement productIdElement = _xmlReader.GetElement(item, ElementProductId);
                XElement isListedElement = _xmlReader.GetElement(item, ElementIsListed);
                XElement extendingElement = _xmlReader.GetElement(item, ElementExtending);
                int? productId = _xmlReader.GetElementIntValue(productIdElement);
                int? isListed = _xmlReader.GetElementIntValue(isListedElement);
                int? extending = null;
                if(extendingElement != null)
                {
                    extending = _xmlReader.GetElementIntValue(extendingElement);
                }


                if (productId.HasValue && isListed.HasValue)
                {
                    DirSessionProduct rallatoSessionProduct = new DirSessionProduct();
                    rallatoSessionProduct.Id = productId.Value;
                    rallatoSessionProduct.IsListed = isListed.Value.Equals(1) ? true : false;
                    rallatoSessionProduct.Extending = extending.HasValue ? (extending.Value.Equals(1) ? true : false) : false;

                    ret.Add(rallatoSessionProduct);
                }
            }

            return ret;
        }

        /// <summary>
        /// The SceneId element text must be a GUID, so a missing or malformed id throws and stops
        /// GetScenes.
        /// </summary>
        private Guid GetSceneId(XElement sceneElement)
        {
            XElement sceneIdElement = _xmlReader.GetElement(sceneElement, ElementSceneId);
            string sceneId = _xmlReader.GetElementStringValue(sceneIdElement);

            return new Guid(sceneId);
        }
    }
}
