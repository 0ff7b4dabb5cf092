/*
 * Contract for processing a downloaded package against a database connection, with separate
 * folders and sync key objects for download, upload and upgrade scripts, plus a default sync
 * definition and a full-sync flag.
 */
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Downloading.PackageProcessing
{
    public interface IDownloadPackageProcessor
    {
        void Process(IFolder downloadPackageFolder, IFolder uploadPackageFolder, IFolder upgradeScriptsFolder, IDatabaseConnection databaseConnection, object downloadPackageFolderSyncKey, object uploadPackageFolderSyncKey, object upgradeFolderSyncKey, string defaultSyncDefinition, bool isFullSync);
    }
}
