using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using DalleZo.AndroidServices.Core;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService.Monitorings
{
    /// <summary>
    /// Queued scene of one monitoring answer: its photos are uploaded one by one, then the scene
    /// info is sent. The number of uploaded photos is kept in private shared preferences keyed
    /// "SceneId" plus the scene id, so it survives a restart while the photos leave the queue.
    /// </summary>
    internal class UploadScene : UploadItem
    {
        private const string ScenePhotosSharedPreference = "UploadScenePhotos";
        private const string PrefixSceneId = "SceneId";

        private readonly UserSessionId _userSessionId;
        private readonly UploadSceneXml _uploadSceneXml;
        private List<UploadScenePhoto> _uploadScenePhotos;

        internal UploadScene(UserSessionId userSessionId, string xmlText, Guid sceneId)
        {
            _userSessionId = userSessionId;
            _uploadSceneXml = new UploadSceneXml(xmlText);
            SceneId = sceneId;
        }

        internal override UploadItemType Type => UploadItemType.Scene;
        internal override string Identifier => "UploadScene" + SceneId;

        internal Guid SceneId { get; }

        /// <summary>
        /// Throws if the XML has no monitoring answer id.
        /// </summary>
        internal int MonitoringAnswerId => _uploadSceneXml.GetMonitoringAnswerId().Value;

        /// <summary>
        /// Photos still to upload, built once from the images left in the XML.
        /// </summary>
        internal List<UploadScenePhoto> UploadScenePhotos
        {
            get
            {
                if (_uploadScenePhotos == null)
                {
                    var sessionId = new MonitoringAnswer(MonitoringAnswerId).GetSessionId();
                    _uploadScenePhotos = _uploadSceneXml.GetScenePhoto().Select(x => new UploadScenePhoto
                    {
                        FilePath = x.FilePath,
                        UploadScenePhotoRequest = new UploadScenePhotoRequest
                        {
                            UserSessionId = _userSessionId.GetValue(),
                            SessionId = sessionId,
                            SceneId = SceneId,
                            PhotoId = x.PhotoId,
                            MonitoringAnsId = MonitoringAnswerId,
                            PhotoStitchX = x.StitchX,
                            PhotoStitchY = x.StitchY,
                            PhotoExtension = string.Equals(Path.GetExtension(x.FilePath), ".jpg", StringComparison.OrdinalIgnoreCase) ? PhotoExtension.Jpg : PhotoExtension.Jpeg
                        }
                    }).ToList();
                }

                return _uploadScenePhotos;
            }
        }

        /// <summary>
        /// Built on each read; NumberOfPhoto is the count of photos uploaded for this scene and
        /// SeqNo follows the scenes already sent for the answer.
        /// </summary>
        internal SendSceneInfoRequest SendSceneInfoRequest
        {
            get
            {
                var monitoringAnswer = new MonitoringAnswer(MonitoringAnswerId);
                return new SendSceneInfoRequest
                {
                    UserSessionId = _userSessionId.GetValue(),
                    SessionId = monitoringAnswer.GetSessionId(),
                    SceneId = SceneId,
                    SceneTypeId = _uploadSceneXml.GetSceneTypeId().Value,
                    MonitoringAnsId = MonitoringAnswerId,
                    MonitoringDefId = _uploadSceneXml.GetMonitoringDefinitionId().Value,
                    CustomerId = _uploadSceneXml.GetCustomerId().Value,
                    SeqNo = monitoringAnswer.GetCountScenes() + 1,
                    NumberOfPhoto = GetSharedPreferences().GetInt(PrefixSceneId + SceneId, 0),
                    TimeStamp = DateTime.UtcNow
                };
            }
        }

        internal void AddScenePhoto()
        {
            var sharedPreferences = GetSharedPreferences();
            var editor = sharedPreferences.Edit();
            editor.PutInt(PrefixSceneId + SceneId, sharedPreferences.GetInt(PrefixSceneId + SceneId, 0) + 1);
            editor.Commit();
        }

        internal void AddScene()
        {
            new MonitoringAnswer(MonitoringAnswerId).AddScene();
        }

        /// <summary>
        /// Drops the photo count once the scene has left the queue.
        /// </summary>
        internal void ClearCache()
        {
            var editor = GetSharedPreferences().Edit();
            editor.Remove(PrefixSceneId + SceneId);
            editor.Commit();
        }

        private static ISharedPreferences GetSharedPreferences()
        {
            return Application.Context.GetSharedPreferences(ScenePhotosSharedPreference, FileCreationMode.Private);
        }
    }
}
