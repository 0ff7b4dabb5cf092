/*
 * Sends every upload package in a folder, one after another, and reports results through two
 * events. Under a lock on the caller's key, each package is sent with the Guid parsed from its
 * name, then deleted, then PackageUploaded fires with the creation time parsed from the name. An
 * empty folder still produces one send of an EmptyUploadFile, which fires no event. A network
 * failure stops the loop and is rethrown; UploadingPackageFailed fires first when the server
 * answered 500.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Ixritec.Sync.Client.Core.Logging;
using Ixritec.Sync.Client.Core.Uploading.FileSending;
using Ixritec.Sync.Client.Core.Uploading.UploadFileGetting;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.Sync.Client.Core.Uploading
{
    public class Uploader : IUploader
    {
        private readonly IUploadFileGetter uploadFileGetter;
        private readonly IUploadFileSender uploadFileSender;
        public event EventHandler<SyncUploadPackageEventArgs> PackageUploaded;
        public event EventHandler<SyncUploadPackageEventArgs> UploadingPackageFailed;

        public Uploader(IUploadFileGetter uploadFileGetter, IUploadFileSender uploadFileSender)
        {
            this.uploadFileGetter = uploadFileGetter;
            this.uploadFileSender = uploadFileSender;
        }

        public void Upload(SyncInfo syncInfo, Guid sessionId, IFolder uploadPackageFolder, object syncUploadKey)
        {
            ClientLogger.LogNotice("Uploading started.");
            // Calls that pass the same key object run one at a time, and the lock is released when
            // an exception leaves the block.
            lock (syncUploadKey)
            {
                foreach (IUploadFile uploadPackage in GetUploadPackages(uploadPackageFolder))
                {
                    try
                    {
                        Guid? uploadId = GetPackageId(uploadPackage.Name);
                        ClientLogger.LogNotice("Uploading package {0} started.", uploadPackage.Name);
                        uploadFileSender.Send(uploadPackage, syncInfo, sessionId, uploadId);
                        ClientLogger.LogNotice("Uploading package {0} finished.", uploadPackage.Name);
                        // Deletion happens only after Send returns, so a package whose send throws
                        // stays in the folder.
                        uploadPackage.Delete();
                        if (!(uploadPackage is EmptyUploadFile))
                            OnPackageUploaded(new SyncUploadPackageEventArgs(GetCreatedDateTime(uploadPackage)));
                        ClientLogger.LogNotice("Uploading package {0} removed.", uploadPackage.Name);
                    }

                    catch (NetworkCommunicationException ex)
                    {
                        ClientLogger.LogNotice("Upload NetworkCommunicationException: {0}", ex);
                        if (!(uploadPackage is EmptyUploadFile))
                        {
                            if (ex.HttpStatusCode == (int)HttpStatusCode.InternalServerError)
                                OnUploadingPackageFailed(new SyncUploadPackageEventArgs(GetCreatedDateTime(uploadPackage)));
                        }

                        // Rethrowing ends the loop, so later packages are not attempted in this
                        // call; other exception types propagate without any event.
                        throw;
                    }
                }
            }
            ClientLogger.LogNotice("Uploading finished.");
        }

        private Guid? GetPackageId(string uploadPackageName)
        {
            // Names are split on underscores after the extension is dropped. For a_b_c_d.gz the
            // fourth part, d, is parsed as the Guid; fewer than four parts, or text that is not a
            // Guid, gives null.
            string[] sa = Path.GetFileNameWithoutExtension(uploadPackageName).Split('_');
            var uploadIdString = sa.Length >= 4 ? sa[3] : null;
            Guid? uploadId;

            uploadId = null;

            Guid parsedId;
            if (!string.IsNullOrEmpty(uploadIdString) && Guid.TryParse(uploadIdString, out parsedId))
                uploadId = parsedId;

            return uploadId;
        }

        protected virtual void OnPackageUploaded(SyncUploadPackageEventArgs e)
        {
            // Copying the delegate first means an unsubscribe between the check and the call
            // cannot leave a null to invoke.
            EventHandler<SyncUploadPackageEventArgs> handler = PackageUploaded;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnUploadingPackageFailed(SyncUploadPackageEventArgs e)
        {
            EventHandler<SyncUploadPackageEventArgs> handler = UploadingPackageFailed;
            if (handler != null) handler(this, e);
        }



        private List<IUploadFile> GetUploadPackages(IFolder uploadPackageFolder)
        {
            var result = uploadFileGetter.Get(uploadPackageFolder).ToList();

            // A folder with no packages still yields one item, so the list always has at least one
            // entry.
            if (!result.Any())
                result.Add(new EmptyUploadFile());

            return result;
        }

        private DateTime GetCreatedDateTime(IUploadFile uploadPackage)
        {
            // The third underscore-separated part must be 14 digits in yyyyMMddHHmmss form. Fewer
            // than three parts throws IndexOutOfRangeException, and text in any other form throws
            // FormatException.
            return DateTime.ParseExact(Path.GetFileNameWithoutExtension(uploadPackage.Name).Split('_')[2], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
