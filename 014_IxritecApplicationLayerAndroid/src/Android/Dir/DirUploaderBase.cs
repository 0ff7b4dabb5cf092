/*
 * Loads or creates one JSON record per monitoring answer in the working folder's DirUpload
 * subfolder. Its photos are copied into a subfolder named after the answer. The Submit methods add
 * a scene or mark the session submitted and save the record at once. UploadSubmitFilesAsync lets
 * only one run proceed, picks the records with pending files and passes each to UploadRecordAsync.
 * That method saves the record after every photo, scene and session step, so a later run resumes
 * where the previous one stopped. All record file reads and writes go through one lock. Status,
 * count and stitched-photo queries read the same records from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Dir.Contract;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Dir;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Android.Android.Dir
{
    /// <summary>
    /// Keeps submitted DIR/RIR scenes and sessions in the working folder (one record per
    /// monitoring answer, with copies of its photos) and uploads them through the platform's
    /// upload manager: each photo, then each scene's info, then the session's info once it was
    /// submitted and all its scenes are sent.
    /// </summary>
    abstract class DirUploaderBase
    {
        /// <summary>
        /// The DirUpload folder holds "{answerId}.json" records next to "{answerId}" photo folders.
        /// </summary>
        private const string DirFolderName = "DirUpload";
        private const string RecordExtension = ".json";
        private const string PhotoExtension = ".jpg";

        /// <summary>
        /// Initial count 1, taken with a zero timeout, so a second caller does not wait; it returns
        /// at once.
        /// </summary>
        private readonly SemaphoreSlim _uploadLock = new SemaphoreSlim(1);
        /// <summary>
        /// Guards each single read, write or delete of a record file.
        /// </summary>
        private readonly object _recordLock = new object();
        /// <summary>
        /// Replaced at the start of each upload run, so CancelUploading always targets the latest
        /// run.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public event EventHandler<SceneSentEventArgs> SceneSent;

        public event EventHandler<AllSceneForSceneTypeSentEventArgs> AllSceneForSceneTypeSent;

        public event EventHandler<SessionSenEventArgs> SessionSent;

        public event EventHandler<DirFilesUploadingEventHandler> FileUploading;

        public event EventHandler<DirMetaDataPhotosStatus> UploadingStatusChanged;

        protected abstract IPlatformDirUploadManager PlatformDirUploadManager { get; }

        public async Task SubmitDirScene(int monitoringDefId, int answerId, int sceneTypeId, int sceneSeqNo, Customer customer, IEnumerable<DirPhotoFileData> photos)
        {
            // Reuses the answer's record when it is on disk, so every scene of an answer shares
            // one SessionId. The record's customer is overwritten on each call.
            var record = LoadRecord(answerId) ?? CreateRecord(SessionMetadataFileProviderType.Dir, monitoringDefId, answerId);
            record.CustomerId = customer.CustomerInternalId;
            // Photos are copied before the record is saved, so a copy failure leaves the record
            // file unchanged. Each DIR scene gets a new scene id, and the caller supplies the
            // sequence number.
            record.Scenes.Add(await CreateSceneAsync(answerId, new DirSceneMetadata { SceneId = Guid.NewGuid(), SceneTypeId = sceneTypeId, SceneSeqNo = sceneSeqNo }, photos, null));
            SaveRecord(record);
        }

        public async Task SubmitDirSession(int monitoringDefId, int answerId, int numberOfScenes, Customer customer, int deviceId, IEnumerable<DirSessionProduct> products)
        {
            var record = LoadRecord(answerId) ?? CreateRecord(SessionMetadataFileProviderType.Dir, monitoringDefId, answerId);
            SubmitSession(record, numberOfScenes, customer, deviceId, products);
        }

        public void SubmitRirScene(int monitoringDefId, int answerId, int sceneTypeId, Guid sceneId, IEnumerable<DirPhotoFileData> photos, DirStitchedPhotoFileData stitchedPhoto)
        {
            var record = LoadRecord(answerId) ?? CreateRecord(SessionMetadataFileProviderType.Rir, monitoringDefId, answerId);
            // The RIR sequence number is the count of stored scenes of the same type plus one. For
            // example, two stored type-7 scenes give 3.
            var sceneSeqNo = record.Scenes.Count(x => x.Scene.SceneTypeId == sceneTypeId) + 1;
            // Blocks the caller until all photo copies finish.
            record.Scenes.Add(CreateSceneAsync(answerId, new DirSceneMetadata { SceneId = sceneId, SceneTypeId = sceneTypeId, SceneSeqNo = sceneSeqNo }, photos, stitchedPhoto).GetAwaiter().GetResult());
            SaveRecord(record);
        }

        public void SubmitRirSession(int monitoringDefId, int answerId, Customer customer, int deviceId, IEnumerable<DirSessionProduct> products)
        {
            var record = LoadRecord(answerId) ?? CreateRecord(SessionMetadataFileProviderType.Rir, monitoringDefId, answerId);
            // The RIR scene count is the number of scenes recorded so far, not a caller value.
            SubmitSession(record, record.Scenes.Count, customer, deviceId, products);
        }

        /// <summary>
        /// Starts an upload of everything pending in the background; a running upload is not
        /// started twice.
        /// </summary>
        public void UploadMetaDataAndPhotos()
        {
            _ = UploadSubmitFilesAsync();
        }

        protected Task<IEnumerable<DirMetaDataPhotosStatus>> GetDirMetaDataPhotosStatuesAsync()
        {
            // One status per record file, including records that were already sent.
            IEnumerable<DirMetaDataPhotosStatus> result = LoadRecords().Select(CreateStatus).ToList();
            return Task.FromResult(result);
        }

        protected Task<int> GetFileCountAsync()
        {
            // Sent records contribute 0, so the total counts only unsent photos, scenes and
            // sessions.
            return Task.FromResult(LoadRecords().Sum(GetPendingFileCount));
        }

        protected async Task<UploadDirFilesResult> UploadSubmitFilesAsync()
        {
            // Without a network, the method returns before taking the lock or reading any record.
            using (var connectivity = ApplicationSessionContext.Instance.NetworkConnectivityFactory.Create())
            {
                if (!connectivity.GetIsNetworkAvailable())
                {
                    return UploadDirFilesResult.InternetNotAvailable;
                }
            }

            // WaitAsync(0) returns false at once while another run holds the lock. That case is
            // reported as SomeFilesNotUpload.
            if (!await _uploadLock.WaitAsync(0))
            {
                return UploadDirFilesResult.SomeFilesNotUpload;
            }

            try
            {
                _cancellationTokenSource = new CancellationTokenSource();
                // The platform hooks run before any record is read.
                await PlatformDirUploadManager.RequestExtendedExecutionAsync();
                await PlatformDirUploadManager.ProcessUnfinishedUploadOperationsAsync();

                // Total counts photos, scenes and sessions. For example, one pending scene with 3
                // unsent photos plus a submitted session gives 3 + 1 + 1 = 5.
                var records = LoadRecords().Where(x => GetPendingFileCount(x) > 0).ToList();
                var progress = new UploadProgress { Total = records.Sum(GetPendingFileCount) };
                var failedRecords = 0;

                foreach (var record in records)
                {
                    // A failed record does not stop the loop, and the next one is tried.
                    // Cancellation thrown inside the record upload skips the rest and lands in the
                    // catch below.
                    if (!await UploadRecordAsync(record, progress, _cancellationTokenSource.Token))
                    {
                        failedRecords++;
                    }

                    // Raised after each record, whether it failed or not, with the counts reread
                    // from the record object.
                    UploadingStatusChanged?.Invoke(this, CreateStatus(record));
                }

                // Covers a cancel that was not thrown: the manager returned a status instead, so
                // the loop finished.
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    return UploadDirFilesResult.Canceled;
                }

                // For example, 3 records with 0 failures give Successfully, 3 failures give
                // UploadFailed, and 1 failure gives SomeFilesNotUpload. With no pending records, 0
                // == 0 gives Successfully.
                return failedRecords == 0 ? UploadDirFilesResult.Successfully
                    : failedRecords == records.Count ? UploadDirFilesResult.UploadFailed
                    : UploadDirFilesResult.SomeFilesNotUpload;
            }
            catch (OperationCanceledException)
            {
                return UploadDirFilesResult.Canceled;
            }
            finally
            {
                // Released on every path, including cancellation, so the next call can start a
                // run.
                _uploadLock.Release();
            }
        }

        protected void CancelUploading()
        {
            // Does nothing when no run has started yet.
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Removes the records and photos of every answer that is not in the given set.
        /// </summary>
        protected Task DeleteUnusedFilesAsync(HashSet<int> answerIds)
        {
            // Each removed answer loses both its JSON record and its photo folder.
            foreach (var record in LoadRecords().Where(x => !answerIds.Contains(x.MonitoringAnsId)))
            {
                DeleteRecord(record.MonitoringAnsId);
            }

            return Task.CompletedTask;
        }

        protected Task<StitchedPhotoRequestDetails> GetStitchedPhotoRequestDetailsAsync(int monitoringAnswerInternalId, int monitoringSceneTypeInternalId, int monitoringSceneInternalId)
        {
            // The third id is matched against the scene's sequence number, not a scene id. A
            // missing record, scene or stitched photo gives a null path and so OtherError.
            var scene = LoadRecord(monitoringAnswerInternalId)?.Scenes
                .FirstOrDefault(x => x.Scene.SceneTypeId == monitoringSceneTypeInternalId && x.Scene.SceneSeqNo == monitoringSceneInternalId);

            return Task.FromResult(CreateStitchedPhotoRequestDetails(scene?.StitchedPhoto?.UploadFilePath));
        }

        protected Task<StitchedPhotoRequestDetails> GetStitchedPhotoRequestDetailsAsync(string photoName)
        {
            // Compares only file names, so photoName may be a full path or URL whose last segment
            // names the local copy. The first match wins.
            var localPath = LoadRecords()
                .SelectMany(x => x.Scenes)
                .Select(x => x.StitchedPhoto?.UploadFilePath)
                .FirstOrDefault(x => x != null && Path.GetFileName(x) == Path.GetFileName(photoName));

            // With no local copy, photoName itself is returned as a remote URL with Ok and no
            // cookies.
            var result = localPath != null
                ? CreateStitchedPhotoRequestDetails(localPath)
                : new StitchedPhotoRequestDetails { Result = StitchedPhotoUriRequestResult.Ok, Url = photoName, IsLocalUrl = false, RequiredCookies = new List<Ixritec.ApplicationLayer.Monitorings.Data.CookieInfo>() };

            return Task.FromResult(result);
        }

        private static StitchedPhotoRequestDetails CreateStitchedPhotoRequestDetails(string localPath)
        {
            // Local results require the file to still exist. Once the session is sent its photos
            // are deleted, and the result becomes OtherError.
            return localPath != null && File.Exists(localPath)
                ? new StitchedPhotoRequestDetails { Result = StitchedPhotoUriRequestResult.Ok, Url = localPath, IsLocalUrl = true, RequiredCookies = new List<Ixritec.ApplicationLayer.Monitorings.Data.CookieInfo>() }
                : new StitchedPhotoRequestDetails { Result = StitchedPhotoUriRequestResult.OtherError };
        }

        private void SubmitSession(DirUploadRecord record, int numberOfScenes, Customer customer, int deviceId, IEnumerable<DirSessionProduct> products)
        {
            record.NumberOfScenes = numberOfScenes;
            record.CustomerId = customer.CustomerInternalId;
            record.DeviceId = deviceId;
            // A null product list is stored as an empty one.
            record.Products = products?.ToList() ?? new List<DirSessionProduct>();
            // Session info is posted only after every pending scene has uploaded, even if this
            // flag is set earlier.
            record.IsSessionSubmitted = true;
            SaveRecord(record);
        }

        private async Task<bool> UploadRecordAsync(DirUploadRecord record, UploadProgress progress, CancellationToken cancellationToken)
        {
            // Uses Guid.Empty when no token is stored.
            var userSessionId = (await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync())?.SessionId ?? Guid.Empty;

            // Scenes already marked Successful are skipped, which is how a resumed run continues.
            foreach (var scene in record.Scenes.Where(x => x.Status != DirUploadStatus.Successful))
            {
                // Skips photos the server already accepted. GetPhotos includes the stitched photo.
                foreach (var photo in scene.GetPhotos().Where(x => !scene.UploadedPhotoIds.Contains(x.PhotoId)))
                {
                    // Throws OperationCanceledException, which UploadSubmitFilesAsync turns into
                    // Canceled.
                    cancellationToken.ThrowIfCancellationRequested();

                    var photoFile = await PlatformDirUploadManager.GetPhotoFileAsync(photo.UploadFilePath);
                    var photoData = new UploadScenePhotoRequest
                    {
                        UserSessionId = userSessionId,
                        SessionId = record.SessionId,
                        SceneId = scene.Scene.SceneId,
                        PhotoId = photo.PhotoId,
                        MonitoringAnsId = record.MonitoringAnsId,
                        PhotoStitchX = photo.PhotoAxisX,
                        PhotoStitchY = photo.PhotoAxisY,
                        PhotoExtension = DalleZo.Dir.Contract.PhotoExtension.Jpg
                    }.Serialize();

                    // A missing file or non-successful post stops this record. The scene info is
                    // never sent while any of its photos is missing.
                    if (photoFile == null || await PlatformDirUploadManager.UploadScenePhotoAsync(photoFile, GetServiceUri(Definitions.UploadScenePhotoUri), photoData, scene.Scene.SceneId, cancellationToken) != DirUploadStatus.Successful)
                    {
                        return false;
                    }

                    scene.UploadedPhotoIds.Add(photo.PhotoId);
                    // Saving after each photo persists UploadedPhotoIds, so a retry does not
                    // resend the photo.
                    SaveRecord(record);
                    ReportProgress(progress);
                }

                var sceneInfoRequest = new SendSceneInfoRequest
                {
                    UserSessionId = userSessionId,
                    SessionId = record.SessionId,
                    SceneId = scene.Scene.SceneId,
                    SceneTypeId = scene.Scene.SceneTypeId,
                    MonitoringAnsId = record.MonitoringAnsId,
                    MonitoringDefId = record.MonitoringDefId,
                    CustomerId = record.CustomerId
                };

                // Any returned status is stored. Failed and NetworkFailed leave the scene pending
                // for the next run.
                scene.Status = await PlatformDirUploadManager.UploadSceneAsync(await WriteRequestFileAsync(record, sceneInfoRequest), sceneInfoRequest, GetServiceUri(Definitions.SendSceneInfoUri), cancellationToken);
                SaveRecord(record);

                if (scene.Status != DirUploadStatus.Successful)
                {
                    return false;
                }

                ReportProgress(progress);
                SceneSent?.Invoke(this, new SceneSentEventArgs(record.MonitoringAnsId, scene.Scene.SceneTypeId, scene.Scene.SceneSeqNo));

                // Fires when the scene just sent was the last unsent one of its type.
                if (record.Scenes.Where(x => x.Scene.SceneTypeId == scene.Scene.SceneTypeId).All(x => x.Status == DirUploadStatus.Successful))
                {
                    AllSceneForSceneTypeSent?.Invoke(this, new AllSceneForSceneTypeSentEventArgs(record.MonitoringAnsId, scene.Scene.SceneTypeId, record.IsSessionSubmitted, false));
                }
            }

            // Reached only when every pending scene succeeded in this pass, since any failure
            // returned above. Already-sent sessions are not posted again.
            if (record.IsSessionSubmitted && !IsSent(record))
            {
                var sessionInfoRequest = new SendSessionInfoRequest
                {
                    UserSessionId = userSessionId,
                    SessionId = record.SessionId,
                    NumberOfScenes = record.NumberOfScenes ?? record.Scenes.Count,
                    TimeStamp = DateTime.UtcNow,
                    MonitoringDefId = record.MonitoringDefId,
                    MonitoringAnsId = record.MonitoringAnsId,
                    CustomerId = record.CustomerId,
                    Products = record.Products
                };

                var sessionResult = await PlatformDirUploadManager.UploadSessionAsync(await WriteRequestFileAsync(record, sessionInfoRequest), GetServiceUri(Definitions.SendSessionInfoUri), cancellationToken);
                // Only the status is persisted.
                record.SessionStatus = sessionResult.Item1;
                SaveRecord(record);

                if (!IsSent(record))
                {
                    return false;
                }

                ReportProgress(progress);
                // After a successful send only the photo folder is removed. The JSON record stays
                // with a sent status, reports 0 pending, and is removed only by
                // DeleteUnusedFilesAsync.
                DeletePhotos(record.MonitoringAnsId);
                SessionSent?.Invoke(this, new SessionSenEventArgs(record.MonitoringAnsId));
            }

            return true;
        }

        private void ReportProgress(UploadProgress progress)
        {
            // The counter spans all records of one run, matching the Total computed before the
            // loop.
            progress.Uploaded++;
            FileUploading?.Invoke(this, new DirFilesUploadingEventHandler(progress.Uploaded, progress.Total));
        }

        private static Uri GetServiceUri(string route)
        {
            // Fills the service URL pattern with the server base path and the route.
            return new Uri(string.Format(DirConstants.DirServiceUrlPattern, ApplicationSessionContext.Instance.ServerBasePath, route));
        }

        private static bool IsSent(DirUploadRecord record)
        {
            // SuccessfulWithServerFailed also counts as sent, so that session is neither retried
            // nor counted as pending.
            return record.SessionStatus == DirUploadStatus.Successful || record.SessionStatus == DirUploadStatus.SuccessfulWithServerFailed;
        }

        private static DirMetaDataPhotosStatus CreateStatus(DirUploadRecord record)
        {
            var wasSent = IsSent(record);
            // A sent record reports zero photos. Otherwise it reports all photos, stitched one
            // included, against those already uploaded.
            return new DirMetaDataPhotosStatus(record.MonitoringAnsId,
                wasSent ? 0 : record.Scenes.Sum(x => x.GetPhotos().Count()),
                wasSent ? 0 : record.Scenes.Sum(x => x.UploadedPhotoIds.Count),
                wasSent);
        }

        private static int GetPendingFileCount(DirUploadRecord record)
        {
            if (IsSent(record))
            {
                return 0;
            }

            var pendingScenes = record.Scenes.Where(x => x.Status != DirUploadStatus.Successful).ToList();
            // For example, scene A Successful, scene B with 2 of 4 photos uploaded, and the
            // session not submitted give 2 + 1 + 0 = 3. Photos of successful scenes are not
            // counted.
            return pendingScenes.Sum(x => x.GetPhotos().Count(p => !x.UploadedPhotoIds.Contains(p.PhotoId)))
                   + pendingScenes.Count
                   + (record.IsSessionSubmitted ? 1 : 0);
        }

        private static DirUploadRecord CreateRecord(SessionMetadataFileProviderType type, int monitoringDefId, int answerId)
        {
            // A new SessionId is created only here, once per answer record.
            return new DirUploadRecord { Type = type, MonitoringDefId = monitoringDefId, MonitoringAnsId = answerId, SessionId = Guid.NewGuid() };
        }

        private async Task<DirUploadScene> CreateSceneAsync(int answerId, DirSceneMetadata sceneMetadata, IEnumerable<DirPhotoFileData> photos, DirStitchedPhotoFileData stitchedPhoto)
        {
            var scene = new DirUploadScene { Scene = sceneMetadata };

            // Photos are copied one at a time. A failing copy propagates before any scene is
            // added.
            foreach (var photo in photos)
            {
                scene.Photos.Add(new DirPhotoMetadata
                {
                    UploadFilePath = await CopyPhotoAsync(answerId, photo.Id, photo.PhotoFile),
                    PhotoId = photo.Id,
                    PhotoAxisX = photo.AxisX,
                    PhotoAxisY = photo.AxisY,
                    IsCropped = photo.IsCropped
                });
            }

            if (stitchedPhoto != null)
            {
                scene.StitchedPhoto = new DirStitchedPhotoMetadata
                {
                    UploadFilePath = await CopyPhotoAsync(answerId, stitchedPhoto.Id, stitchedPhoto.PhotoFile),
                    PhotoId = stitchedPhoto.Id
                };
            }

            return scene;
        }

        private static async Task<string> CopyPhotoAsync(int answerId, Guid photoId, IFile photoFile)
        {
            var photosFolder = Path.Combine(GetDirFolderPath(), answerId.ToString());
            Directory.CreateDirectory(photosFolder);
            // The path is "{answerId}/{photoId:N}.jpg", with a .jpg extension whatever the source
            // file type.
            var targetPath = Path.Combine(photosFolder, photoId.ToString("N") + PhotoExtension);

            using (var source = await photoFile.OpenStreamForReadAsync())
            using (var target = File.Create(targetPath))
            {
                await source.CopyToAsync(target);
            }

            return targetPath;
        }

        private static async Task<IFile> WriteRequestFileAsync<T>(DirUploadRecord record, T request)
        {
            var requestsFolder = Path.Combine(GetDirFolderPath(), record.MonitoringAnsId.ToString());
            Directory.CreateDirectory(requestsFolder);
            // The name depends only on request type and answer id, so for example every scene of
            // answer 42 reuses "SendSceneInfoRequest_42.xml".
            var requestFile = await ApplicationSessionContext.Instance.TempFolder.CreateFileAsync(typeof(T).Name + "_" + record.MonitoringAnsId + ".xml", true);

            using (var stream = await requestFile.OpenStreamForWriteAsync())
            {
                // Truncates the file, so a shorter request does not leave the tail of a longer
                // earlier one.
                stream.SetLength(0);
                new NetworkDataSerializer().Serialize(stream, request);
            }

            return requestFile;
        }

        private static string GetDirFolderPath()
        {
            var path = Path.Combine(ApplicationSessionContext.Instance.WorkingFolder.Path, DirFolderName);
            // Created on every call, so callers can write into it without checking first.
            Directory.CreateDirectory(path);
            return path;
        }

        private DirUploadRecord LoadRecord(int answerId)
        {
            var path = Path.Combine(GetDirFolderPath(), answerId + RecordExtension);
            lock (_recordLock)
            {
                // Returns null for an unknown answer, and callers then create a new record.
                return File.Exists(path) ? JsonConvert.DeserializeObject<DirUploadRecord>(File.ReadAllText(path)) : null;
            }
        }

        private List<DirUploadRecord> LoadRecords()
        {
            lock (_recordLock)
            {
                // Only top-level .json files are read. The answer photo folders are directories
                // and do not match.
                return Directory.GetFiles(GetDirFolderPath(), "*" + RecordExtension)
                    .Select(x => JsonConvert.DeserializeObject<DirUploadRecord>(File.ReadAllText(x)))
                    .ToList();
            }
        }

        private void SaveRecord(DirUploadRecord record)
        {
            lock (_recordLock)
            {
                // The whole record is rewritten into a file named after the answer id, one file
                // per answer.
                File.WriteAllText(Path.Combine(GetDirFolderPath(), record.MonitoringAnsId + RecordExtension), JsonConvert.SerializeObject(record));
            }
        }

        private void DeleteRecord(int answerId)
        {
            lock (_recordLock)
            {
                File.Delete(Path.Combine(GetDirFolderPath(), answerId + RecordExtension));
            }

            // Photo folders are deleted outside the record lock.
            DeletePhotos(answerId);
        }

        private static void DeletePhotos(int answerId)
        {
            var photosFolder = Path.Combine(GetDirFolderPath(), answerId.ToString());
            if (Directory.Exists(photosFolder))
            {
                // Recursive, so the photos and the answer folder go together.
                Directory.Delete(photosFolder, true);
            }
        }

        private class UploadProgress
        {
            /// <summary>
            /// Incremented once per photo, scene and session sent in the current run.
            /// </summary>
            internal int Uploaded { get; set; }

            internal int Total { get; set; }
        }

        /// <summary>
        /// What was submitted for one monitoring answer and how far its upload got.
        /// </summary>
        private class DirUploadRecord
        {
            public SessionMetadataFileProviderType Type { get; set; }

            public int MonitoringDefId { get; set; }

            public int MonitoringAnsId { get; set; }

            public Guid SessionId { get; set; }

            public int CustomerId { get; set; }

            public int DeviceId { get; set; }

            /// <summary>
            /// Set only by SubmitSession and stays null until then.
            /// </summary>
            public int? NumberOfScenes { get; set; }

            public List<DirSessionProduct> Products { get; set; } = new List<DirSessionProduct>();

            public bool IsSessionSubmitted { get; set; }

            /// <summary>
            /// Stays Created until session info is first posted.
            /// </summary>
            public DirUploadStatus SessionStatus { get; set; } = DirUploadStatus.Created;

            public List<DirUploadScene> Scenes { get; set; } = new List<DirUploadScene>();
        }

        private class DirUploadScene
        {
            public DirSceneMetadata Scene { get; set; }

            /// <summary>
            /// Holds the last status returned for the scene info post.
            /// </summary>
            public DirUploadStatus Status { get; set; } = DirUploadStatus.Created;

            public List<DirPhotoMetadata> Photos { get; set; } = new List<DirPhotoMetadata>();

            public DirStitchedPhotoMetadata StitchedPhoto { get; set; }

            /// <summary>
            /// Ids of photos the server accepted. It is persisted with the record so resumed runs
            /// skip them.
            /// </summary>
            public List<Guid> UploadedPhotoIds { get; set; } = new List<Guid>();

            /// <summary>
            /// The scene's photos followed by its stitched photo, which is uploaded like the others.
            /// </summary>
            public IEnumerable<DirPhotoMetadata> GetPhotos()
            {
                // The stitched entry copies only path and id. Its axis values stay at their
                // defaults when the photo request is built.
                return StitchedPhoto == null
                    ? Photos
                    : Photos.Concat(new[] { new DirPhotoMetadata { UploadFilePath = StitchedPhoto.UploadFilePath, PhotoId = StitchedPhoto.PhotoId } });
            }
        }
    }
}
