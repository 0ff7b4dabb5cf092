/*
 * Storage contract for pending and running download tasks keyed by file id, letting
 * DownloadManager queue, look up, mark in progress and remove tasks.
 */
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;

namespace Ixritec.SalesFolderService.Client.DownloadManaging.Store
{
	public interface IDownloadManagerStore
	{
		void Add(int fileId, IDownloadTaskInfo downloadTaskInfo);
		void Remove(int fileId);
		void RemoveAll();
		IDownloadTaskInfo GetDownloadParamsToProcess();
		DownloadFileInfo GetDownloadFileInfo(int fileId);
		void ChangeStatusToInProgress(int fileId);
		bool ContainsFile(int fileId);
		bool IsEmpty();
		bool IsDownloadFileInProgress(int fileId);
	}
}
