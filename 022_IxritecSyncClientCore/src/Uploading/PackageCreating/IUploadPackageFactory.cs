/*
 * Contract for creating an IUploadPackage in the given upload and temp folders for a sync mode and
 * a package id.
 */
using System;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.Uploading.PackageCreating
{
    public interface IUploadPackageFactory
    {
        IUploadPackage Create(IFolder uploadFileFolder, IFolder tempFolder, SyncMode syncMode, Guid packageId);
    }
}
