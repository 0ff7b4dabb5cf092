/*
 * Android directory uploader whose upload work is inherited from DirUploaderBase. This class
 * supplies the platform upload manager and exposes the inherited members through explicit
 * IDirUploader implementations. Each instance owns one AndroidDirUploaderManager, which is created
 * in the constructor and handed to the base class through PlatformDirUploadManager.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Dir;

namespace Ixritec.ApplicationLayer.Android.Android.Dir
{
    class AndroidDirUploader : DirUploaderBase, IDirUploader
    {
        private readonly AndroidDirUploaderManager _manager;

        public AndroidDirUploader()
        {
            _manager = new AndroidDirUploaderManager();
        }

        /// <summary>
        /// The base class reaches platform-specific upload operations through this property, so it
        /// returns the same manager for the uploader's whole life.
        /// </summary>
        protected override IPlatformDirUploadManager PlatformDirUploadManager => _manager;

        event EventHandler<SceneSentEventArgs> IDirUploader.SceneSent
        {
            // Subscribing through the interface attaches the handler to the inherited event of the
            // same name, so interface and class subscribers share one invocation list.
            add { this.SceneSent += value; }
            remove { this.SceneSent -= value; }
        }

        event EventHandler<AllSceneForSceneTypeSentEventArgs> IDirUploader.AllSceneForSceneTypeSent
        {
            add { this.AllSceneForSceneTypeSent += value; }
            remove { this.AllSceneForSceneTypeSent -= value; }
        }

        event EventHandler<SessionSenEventArgs> IDirUploader.SessionSent
        {
            add { this.SessionSent += value; }
            remove { this.SessionSent -= value; }
        }

        event EventHandler<DirFilesUploadingEventHandler> IDirUploader.FileUploading
        {
            add { this.FileUploading += value; }
            remove { this.FileUploading -= value; }
        }

        event EventHandler<DirMetaDataPhotosStatus> IDirUploader.UploadingStatusChanged
        {
            add { this.UploadingStatusChanged += value; }
            remove { this.UploadingStatusChanged -= value; }
        }

        Task<IEnumerable<DirMetaDataPhotosStatus>> IDirUploader.GetDirMetaDataPhotosStatuesAsync()
        {
            // Explicit interface members cannot be called by simple name, so these unqualified
            // calls bind to the inherited methods rather than recursing into themselves.
            return GetDirMetaDataPhotosStatuesAsync();
        }

        Task<int> IDirUploader.GetFileCountAsync()
        {
            return GetFileCountAsync();
        }

        Task<UploadDirFilesResult> IDirUploader.UploadSubmitFilesAsync()
        {
            return UploadSubmitFilesAsync();
        }

        void IDirUploader.CancelUploading()
        {
            CancelUploading();
        }

        Task IDirUploader.DeleteUnusedFilesAsync(HashSet<int> answerIds)
        {
            return DeleteUnusedFilesAsync(answerIds);
        }

        Task<Ixritec.ApplicationLayer.Monitorings.Data.StitchedPhotoRequestDetails> IDirUploader.GetStitchedPhotoRequestDetailsAsync(int monitoringAnswerInternalId, int monitoringSceneTypeInternalId, int monitoringSceneInternalId)
        {
            // The base qualifier sends the call to DirUploaderBase explicitly; the overload taking
            // a photo name below does the same.
            return base.GetStitchedPhotoRequestDetailsAsync(monitoringAnswerInternalId, monitoringSceneTypeInternalId, monitoringSceneInternalId);

        }
        Task<Ixritec.ApplicationLayer.Monitorings.Data.StitchedPhotoRequestDetails> IDirUploader.GetStitchedPhotoRequestDetailsAsync(string photoName)
        {
            return base.GetStitchedPhotoRequestDetailsAsync(photoName);
        }
    }
}
