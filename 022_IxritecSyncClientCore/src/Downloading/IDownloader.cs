/*
 * Downloads a session package into the given folders using a sync key object, and returns a
 * string.
 */
using System;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.Sync.Client.Core.Downloading
{
    public interface IDownloader
    {
        string Download(SyncInfo syncInfo, Guid sessionId, IFolder downloadPackageFolder, IFolder tempFolder, IFolder logFolder, object packageFolderSyncKey);
    }
}
