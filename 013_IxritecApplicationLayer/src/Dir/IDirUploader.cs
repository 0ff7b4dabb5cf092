/*
 * Internal uploader contract for Dir and Rir data: scenes and sessions are submitted per
 * monitoring definition and answer, then meta data, photos and files are uploaded in bulk while
 * the events report progress. The Dir submissions return tasks, while the Rir ones return void.
 * The file upload reports its end state as an UploadDirFilesResult and can be stopped through
 * CancelUploading.
 */
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.BusinessLayer;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Dir
{
    internal interface IDirUploader
    {
        event EventHandler<SceneSentEventArgs> SceneSent;

        event EventHandler<AllSceneForSceneTypeSentEventArgs> AllSceneForSceneTypeSent;

        event EventHandler<SessionSenEventArgs> SessionSent;

        event EventHandler<DirFilesUploadingEventHandler> FileUploading;

        event EventHandler<DirMetaDataPhotosStatus> UploadingStatusChanged;

        /// <summary>
        /// Dir scenes take a sequence number, while SubmitRirScene takes a Guid scene id and an
        /// extra stitched photo.
        /// </summary>
        Task SubmitDirScene(
            int monitoringDefId,
            int answerId,
            int sceneTypeId,
            int sceneSeqNo,
            Customer customer,
            IEnumerable<DirPhotoFileData> photos);

        /// <summary>
        /// Carries the session's scene count along with the device id and the session products.
        /// </summary>
        Task SubmitDirSession(
            int monitoringDefId,
            int answerId,
            int numberOfScenes,
            Customer customer,
            int deviceId,
            IEnumerable<DalleZo.Dir.Contract.DirSessionProduct> products);

        void SubmitRirScene(
            int monitoringDefId,
            int answerId,
            int sceneTypeId,
            Guid sceneId,
            IEnumerable<DirPhotoFileData> photos,
            DirStitchedPhotoFileData stitchedPhoto);

        void SubmitRirSession(
            int monitoringDefId,
            int answerId,
            Customer customer,
            int deviceId,
            IEnumerable<DalleZo.Dir.Contract.DirSessionProduct> products);

        Task<IEnumerable<DirMetaDataPhotosStatus>> GetDirMetaDataPhotosStatuesAsync();

        void UploadMetaDataAndPhotos();

        Task<int> GetFileCountAsync();

        Task<UploadDirFilesResult> UploadSubmitFilesAsync();

        void CancelUploading();

        /// <summary>
        /// The answer ids come as a HashSet, so each id appears only once.
        /// </summary>
        Task DeleteUnusedFilesAsync(HashSet<int> answerIds);

        /// <summary>
        /// Two overloads: this one looks up stitched photo details by three internal ids, the other
        /// by photo name.
        /// </summary>
        Task<StitchedPhotoRequestDetails> GetStitchedPhotoRequestDetailsAsync(
            int monitoringAnswerInternalId,
            int monitoringSceneTypeInternalId,
            int monitoringSceneInternalId);

        Task<StitchedPhotoRequestDetails> GetStitchedPhotoRequestDetailsAsync(string photoName);
    }
}
