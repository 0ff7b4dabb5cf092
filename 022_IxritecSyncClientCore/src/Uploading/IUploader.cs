/*
 * Uploads from a package folder for a session with a sync key object; PackageUploaded and
 * UploadingPackageFailed carry SyncUploadPackageEventArgs.
 */
using System;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.Sync.Client.Core.Uploading
{
    public interface IUploader
    {
        event EventHandler<SyncUploadPackageEventArgs> PackageUploaded;
        event EventHandler<SyncUploadPackageEventArgs> UploadingPackageFailed;

        void Upload(SyncInfo syncInfo, Guid sessionId, IFolder uploadPackageFolder, object syncUploadKey);
    }
}
