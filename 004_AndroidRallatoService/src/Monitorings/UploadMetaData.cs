/*
 * Turns one Monitoring metadata XML into an upload item of type MetaData, producing a
 * SendMultipleScenesRequest and the flat list of blob photos to upload. The request is built once
 * and cached in memory and also, as serialized text, in UploadManager.Requests under this item, so
 * a later instance reloads that text instead of rebuilding it from the XML. Stored text in the
 * older single-scene SendMetaDataRequest form is converted on load. Both the request and Photos go
 * through GetScenes and LoadProducts, which fill _blobDirPhotos only once. The id properties
 * reread the XML on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.AndroidServices.Core;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Dir.Contract;
using DalleZo.Dir.Contract.Enums;

namespace AndroidRallatoService.Monitorings
{
    /// <summary>
    /// One transaction step to send scene
    /// </summary>
    internal class UploadMetaData: UploadItem
    {
        /// <summary>
        /// Parser for this item's XML, read again on each property access.
        /// </summary>
        private readonly UploadMetaDataXml _uploadMetaDataXml;
        private readonly AndroidLogger _logger;
        /// <summary>
        /// Null until GetSendMultipleScenesRequest builds or loads the request, and reset to null
        /// when building fails.
        /// </summary>
        private SendMultipleScenesRequest _sendMultipleScenesRequest;
        private readonly UserSessionId _userSessionId;
        private readonly int _deviceId;
        /// <summary>
        /// Scene photos followed by each scene's stitched photo, filled once by LoadProducts.
        /// </summary>
        private List<BlobDirPhoto> _blobDirPhotos;

        internal UploadMetaData(UserSessionId userSessionId, int deviceId, string xmlText, AndroidLogger androidLogger)
        {
            _userSessionId = userSessionId;
            _deviceId = deviceId;
            _logger = androidLogger;
            _uploadMetaDataXml = new UploadMetaDataXml(xmlText);
        }

        internal override UploadItemType Type => UploadItemType.MetaData;
        /// <summary>
        /// The answer id makes the name distinct, e.g. answer id 42 gives "UploadMetaData42"; this
        /// reads the XML and throws if the id is missing.
        /// </summary>
        internal override string Identifier => "UploadMetaData" + MonitoringAnswerId.ToString();

        /// <summary>
        /// .Value throws InvalidOperationException when the XML gives no integer
        /// MonitoringAnswerId.
        /// </summary>
        internal int MonitoringAnswerId => _uploadMetaDataXml.GetMonitoringAnswerId().Value;
        internal int MonitoringDefinition => _uploadMetaDataXml.GetMonitoringDefinitionId().Value;
        /// <summary>
        /// Plain settable flag that this class never reads or writes itself.
        /// </summary>
        internal bool WasUploaded { get; set; }
        internal int TotalPhotos => _uploadMetaDataXml.TotalPhotos().Value;

        /// <summary>
        /// On the first call the request comes from one of three sources: built from the XML, the
        /// older stored form converted, or the current stored form deserialized.
        /// </summary>
        internal SendMultipleScenesRequest GetSendMultipleScenesRequest()
        {
            if(_sendMultipleScenesRequest == null)
            {
                var dbObject = UploadManager.Requests.GetSendMetaDataRequestAsString(this);
                DataSerializer dataSerializer = new DataSerializer();

                // Nothing is stored yet, so the request is built from the XML and then saved as
                // serialized text for later loads.
                if (dbObject == null)
                {
                    try
                    {
                        LoadRequests();
                    }
                    catch
                    {
                        // LoadRequests assigns the new request before filling it, so this reset
                        // keeps a half-filled request from being returned on the next call, which
                        // retries from the start instead.
                        _sendMultipleScenesRequest = null;
                        throw;
                    }
                    string strValue = dataSerializer.Serialize(_sendMultipleScenesRequest);
                    UploadManager.Requests.SetSendMetaDataRequestAsString(strValue, this);
                }
                else if(dbObject.Contains("SendMetaDataRequest"))
                {
                    var oldSendMetaDataRequest = dataSerializer.Deserialize<SendMetaDataRequest>(dbObject);
                    _sendMultipleScenesRequest = ToSendMultipleScenesRequest(oldSendMetaDataRequest);
                }
                else
                {
                    // Loading from storage leaves _blobDirPhotos unset; Photos fills it from the
                    // XML when it is first read.
                    _sendMultipleScenesRequest = dataSerializer.Deserialize<SendMultipleScenesRequest>(dbObject);
                }
            }

            return _sendMultipleScenesRequest;
        }

        /// <summary>
        /// Works independently of the request, so it can be read before or after
        /// GetSendMultipleScenesRequest and yields the same list either way.
        /// </summary>
        internal List<BlobDirPhoto> Photos
        {
            get 
            {
                if (_blobDirPhotos == null)
                {
                    List<UploadMetaDataScene> scenes = GetScenes();

                    LoadProducts(scenes);
                }

                return _blobDirPhotos;
            }
        }

        /// <summary>
        /// Stitched photos are attached only for FrontendSideStitch. For worker-side stitching, a
        /// StitchedImage in the XML is ignored.
        /// </summary>
        private List<UploadMetaDataScene> GetScenes()
        {
            List<UploadMetaDataScene> uploadMetaDataScenes = new List<UploadMetaDataScene>();
            List<Scene> scenes = _uploadMetaDataXml.GetScenes();
            StitchType stitchType = _uploadMetaDataXml.GetStitchType();

            foreach (var item in scenes)
            {
                List<UploadMetaDataScenePhoto> photos = new List<UploadMetaDataScenePhoto>();

                foreach (ScenePhoto photo in item.Photos)
                {
                    // Each photo path is wrapped in an AndroidFile, and the blob photo keeps the
                    // scene id, photo id and stitch coordinates.
                    AndroidFile androidFile = new AndroidFile(photo.FilePath);
                    BlobDirScenePhoto blobDirScenePhoto = new BlobDirScenePhoto(androidFile, item.SceneId, photo.PhotoId, photo.StitchY, photo.StitchX);

                    photos.Add(new UploadMetaDataScenePhoto
                    {
                        Photo = blobDirScenePhoto,
                        IsCropped = photo.IsCropped
                    });
                }

                BlobDirStitchedPhoto blobDirStitchedPhoto = null;
                if (item.StitchedPhoto != null && stitchType == StitchType.FrontendSideStitch)
                {
                    AndroidFile androidFile = new AndroidFile(item.StitchedPhoto.FilePath);
                    // MonitoringDefinition and MonitoringAnswerId reread the XML here and throw if
                    // either id is missing.
                    blobDirStitchedPhoto = new BlobDirStitchedPhoto(androidFile, item.SceneId, item.StitchedPhoto.PhotoId, MonitoringDefinition, MonitoringAnswerId);
                }

                uploadMetaDataScenes.Add(new UploadMetaDataScene
                {
                    SceneId = item.SceneId,
                    Photos = photos,
                    StitchedPhoto = blobDirStitchedPhoto
                });
            }

            return uploadMetaDataScenes;
        }

        /// <summary>
        /// Keeps the first list it builds, so later calls with other scenes change nothing.
        /// </summary>
        private void LoadProducts(List<UploadMetaDataScene> scenes)
        {
            if (_blobDirPhotos == null)
            {
                List<BlobDirPhoto> blobDirPhotos = new List<BlobDirPhoto>();

                foreach (UploadMetaDataScene scene in scenes)
                {
                    // The order is each scene's photos followed by its stitched photo; for
                    // example, two scenes with three photos and a stitched photo each give eight
                    // entries, ordered 3, S, 3, S.
                    List<BlobDirScenePhoto> tempPhotos = scene.Photos.Select(x => x.Photo).ToList();
                    blobDirPhotos.AddRange(tempPhotos);
                    if(scene.StitchedPhoto != null)
                    {
                        blobDirPhotos.Add(scene.StitchedPhoto);
                    }
                }

                _blobDirPhotos = blobDirPhotos;
            }
        }

        /// <summary>
        /// Fills the cached request field from the XML; missing definition or customer ids throw
        /// before any scene is read.
        /// </summary>
        private void LoadRequests()
        {
            // The field is assigned before filling, which is why the caller resets it when an
            // exception escapes.
            _sendMultipleScenesRequest = new SendMultipleScenesRequest();
            int monitoringDefinition = _uploadMetaDataXml.GetMonitoringDefinitionId().Value;
            int customerId = _uploadMetaDataXml.GetCustomerId().Value;

            _sendMultipleScenesRequest.UserSessionId = _userSessionId.GetValue();
            _sendMultipleScenesRequest.SessionId = _uploadMetaDataXml.MonitoringSessionId();
            _sendMultipleScenesRequest.SceneTypeId = _uploadMetaDataXml.GetSceneTypeId().Value;
            StitchType stitchType = _uploadMetaDataXml.GetStitchType();
            _sendMultipleScenesRequest.StitchType = stitchType;

            List<DirSceneMetaData> ScenesMetaData = new List<DirSceneMetaData>();
            List<UploadMetaDataScene> scenes = GetScenes();

            // Loading the photos here lets Photos share the same scene reading as the request.
            LoadProducts(scenes);

            foreach (UploadMetaDataScene scene in scenes)
            {
                List<DirPhotoMetaData> photos = new List<DirPhotoMetaData>();
                foreach (UploadMetaDataScenePhoto photo in scene.Photos)
                {
                    DirPhotoMetaData dirPhotoMetaData = new DirPhotoMetaData
                    {
                        PhotoId = ((BlobDirPhoto)photo.Photo).PhotoId,
                        PhotoName = ((BlobDirPhoto)photo.Photo).FileName,
                        PhotoStitchX = photo.Photo.StitchX,
                        PhotoStitchY = photo.Photo.StitchY,
                        IsCropped = photo.IsCropped
                    };

                    photos.Add(dirPhotoMetaData);
                }

                string stitchedPhotoNameOrEmpty = null;
                // With server-side stitching the name stays null even when the XML has a stitched
                // image.
                if(stitchType == StitchType.FrontendSideStitch)
                {
                    stitchedPhotoNameOrEmpty = scene.StitchedPhoto?.FileName;
                }
                
                ScenesMetaData.Add(new DirSceneMetaData
                {
                    SessionId = scene.SceneId, 
                    StitchedPhotoName = stitchedPhotoNameOrEmpty, 
                    Photos = photos
                });
            }

            _sendMultipleScenesRequest.ScenesMetaData = ScenesMetaData;
            _sendMultipleScenesRequest.DeviceId = _deviceId;
            _sendMultipleScenesRequest.MonitoringDefId = monitoringDefinition;
            _sendMultipleScenesRequest.MonitoringAnsId = MonitoringAnswerId;
            // This is a UTC time, and the current time is used when the XML has none or it cannot
            // be parsed.
            _sendMultipleScenesRequest.TimeStamp = _uploadMetaDataXml.GetTimeStamp();
            _sendMultipleScenesRequest.CustomerId = customerId;
            _sendMultipleScenesRequest.Products = _uploadMetaDataXml.GetRallatoSessionProducts();
        }

        /// <summary>
        /// Maps an older single-scene request onto the multi-scene shape: its session id becomes
        /// the id of the only scene, and that scene carries the old photos and stitched name.
        /// </summary>
        private SendMultipleScenesRequest ToSendMultipleScenesRequest(SendMetaDataRequest sendMetaDataRequest)
        {
            DirSceneMetaData sceneMetaData = new DirSceneMetaData
            {
                SessionId = sendMetaDataRequest.SessionId,
                StitchedPhotoName = sendMetaDataRequest.StitchedPhotoName,
                Photos = sendMetaDataRequest.Photos
            };

            SendMultipleScenesRequest sendMultipleScenesRequest = new SendMultipleScenesRequest();
            sendMultipleScenesRequest.UserSessionId = sendMetaDataRequest.UserSessionId;
            sendMultipleScenesRequest.SessionId = sendMetaDataRequest.SessionId;
            sendMultipleScenesRequest.SceneTypeId = sendMetaDataRequest.SceneTypeId;
            sendMultipleScenesRequest.StitchType = sendMetaDataRequest.StitchType;
            sendMultipleScenesRequest.ScenesMetaData = new [] { sceneMetaData }; 
            sendMultipleScenesRequest.TimeStamp = sendMetaDataRequest.TimeStamp;
            sendMultipleScenesRequest.MonitoringDefId = sendMetaDataRequest.MonitoringDefId;
            sendMultipleScenesRequest.MonitoringAnsId = sendMetaDataRequest.MonitoringAnsId;
            sendMultipleScenesRequest.CustomerId = sendMetaDataRequest.CustomerId;
            sendMultipleScenesRequest.Products = sendMetaDataRequest.Products;
            sendMultipleScenesRequest.DeviceId = sendMetaDataRequest.DeviceId;
            return sendMultipleScenesRequest;
        }
    }
}
