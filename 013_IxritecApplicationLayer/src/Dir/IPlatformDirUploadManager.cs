/*
 * Internal platform contract that sends Dir scene info, session info and scene photos to the given
 * URIs, each call taking a CancellationToken and reporting a DirUploadStatus.
 */
using DalleZo.Dir.Contract;
using DalleZo.Core.Interfaces.IO;
using System.Threading.Tasks;
using System;
using System.Threading;
using System.Net;

namespace Ixritec.ApplicationLayer.Dir
{
    internal interface IPlatformDirUploadManager
    {
        Task<DirUploadStatus> UploadSceneAsync(
            IFile sceneRequestFile,
            SendSceneInfoRequest sceneInfoRequest,
            Uri sendSceneInfoUri,
            CancellationToken cancellationToken);

        /// <summary>
        /// The session upload also returns an HTTP status code; it is nullable, so callers must
        /// handle a result that has no code.
        /// </summary>
        Task<Tuple<DirUploadStatus, HttpStatusCode?>> UploadSessionAsync(
            IFile sessionRequestFile,
            Uri sendSessionInfoUri,
            CancellationToken cancellationToken);

        Task<DirUploadStatus> UploadScenePhotoAsync(
            IFile scenePhoto,
            Uri uploadScenePhotoUri,
            string photoData,
            Guid sceneId,
            CancellationToken cancellationToken);

        Task<IFile> GetPhotoFileAsync(string uploadFilePath);

        Task ProcessUnfinishedUploadOperationsAsync();

        Task RequestExtendedExecutionAsync();
    }
}
