/*
 * Keeps the queued and running download tasks in a dictionary keyed by file id, and answers the
 * manager's questions about membership, status and which task to run next.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;

namespace Ixritec.SalesFolderService.Client.DownloadManaging.Store
{
	public class DownloadManagerStore : IDownloadManagerStore
	{
		private readonly Dictionary<int, IDownloadTaskInfo> dictionary = new Dictionary<int, IDownloadTaskInfo>();

		public void Add(int fileId, IDownloadTaskInfo downloadTaskInfo)
		{
			// Dictionary.Add throws on a duplicate id, so the manager checks ContainsFile first.
			dictionary.Add(fileId, downloadTaskInfo);
		}

		public void Remove(int fileId)
		{
			dictionary.Remove(fileId);
		}

		public void RemoveAll()
		{
			dictionary.Clear();
		}

		public IDownloadTaskInfo GetDownloadParamsToProcess()
		{
			// Returns the first entry the dictionary enumerates; First throws
			// InvalidOperationException on an empty store, so callers check IsEmpty first.
			return dictionary.Values.First();
		}

		public DownloadFileInfo GetDownloadFileInfo(int fileId)
		{
			return dictionary[fileId].FileInfo;
		}

		public void ChangeStatusToInProgress(int fileId)
		{
			dictionary[fileId].ChangeStatusToInProgress();
		}

		public bool ContainsFile(int fileId)
		{
			return dictionary.ContainsKey(fileId);
		}

		public bool IsEmpty()
		{
			return dictionary.Count == 0;
		}

		public bool IsDownloadFileInProgress(int fileId)
		{
			return dictionary[fileId].Status == DownloadTaskStatus.InProgress;
		}
	}
}
