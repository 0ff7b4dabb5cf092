/*
 * Disposable data destination that can be deleted, copied to a folder, and checked for a GZip
 * header.
 */
using System;
using Ixritec.Sync.DataWriting.XmlWriting;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.Sync.Client.Core.Uploading
{
    public interface IUploadPackage : IDisposable, IDataDestination
    {
        void Delete();
        void CopyTo(IFolder folder);
        bool IsGZipHeader();
    }
}
