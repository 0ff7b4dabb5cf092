/*
 * Maps a file id to the id of the request that started its download, so the finish handler can
 * address the end broadcast to that request.
 */
using System.Collections.Generic;
using Ixritec.SalesFolderService.Client.DownloadManaging;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Downloading
{
    public class DownloadActionStore : IDownloadActionStore
    {
        private readonly Dictionary<int, string> downloadActionStore = new Dictionary<int, string>();
        public void Add(int fileId, string downloadActionId)
        {
            // The first writer wins: a later Add for the same file id is ignored instead of
            // throwing.
            if (!downloadActionStore.ContainsKey(fileId))
            {
                downloadActionStore.Add(fileId, downloadActionId);
            }
        }

        public string GetActionId(int fileId)
        {
            // Throws KeyNotFoundException if the file id was never added or has already been
            // removed.
            return downloadActionStore[fileId];
        }

        public void Remove(int fileId)
        {
            downloadActionStore.Remove(fileId);
        }

        public void RemoveAll()
        {
            downloadActionStore.Clear();
        }
    }
}
