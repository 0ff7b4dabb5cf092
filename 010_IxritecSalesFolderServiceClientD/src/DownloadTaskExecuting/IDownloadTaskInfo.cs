/*
 * Read-only description of one download task; ChangeStatusToInProgress is its one mutator, called
 * when the task is handed to the executor.
 */
using DalleZo.AndroidServices.Core;

namespace Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting
{
	public interface IDownloadTaskInfo
	{
		DownloadFileInfo FileInfo { get; }
		string StorageRoot { get; }
		string ServerUri { get; }
		UserSessionId SessionId { get; }
		string BasicAuthLogin { get; }
		string BasicAuthPassword { get; }
		string CertificateAlias { get; }
		DownloadTaskStatus Status { get; }

		void ChangeStatusToInProgress();
	}
}
