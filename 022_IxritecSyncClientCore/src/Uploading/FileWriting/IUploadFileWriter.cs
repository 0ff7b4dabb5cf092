/*
 * Contract for writing an upload package from an open connection, tagged with a package id.
 */
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Uploading.FileWriting
{
    public interface IUploadFileWriter
    {
        void Write(IUploadPackage uploadPackage, IDatabaseConnection databaseConnection, System.Guid packageId);
    }
}
