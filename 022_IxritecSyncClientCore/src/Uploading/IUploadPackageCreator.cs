/*
 * Contract for creating an upload package in a folder from an open connection and a sync mode,
 * using a temp folder and a sync key object.
 */
using Ixritec.Sync.DataCommon.Database;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.Uploading
{
    public interface IUploadPackageCreator
    {
        void Create(IFolder packageFolder, IFolder tempFolder, IDatabaseConnection databaseConnection, SyncMode syncMode, object packageFolderSyncKey);
    }
}
