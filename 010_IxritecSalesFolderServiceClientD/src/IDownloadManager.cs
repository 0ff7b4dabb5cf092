/*
 * Public face of the download queue: callers enqueue tasks, cancel one id or all of them, and
 * observe per-file start, finish, cancel and progress events, plus first-started and last-finished
 * events around each busy stretch.
 */
using System;
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;

namespace Ixritec.SalesFolderService.Client.DownloadManaging
{
	public interface IDownloadManager
	{
		event EventHandler FirstDownloadFileStarted;

		event EventHandler LastDownloadFileFinished;

		event EventHandler<DownloadFileStartedEventArgs> DownloadFileStarted;

		event EventHandler<DownloadFileFinishedEventArgs> DownloadFileFinished;

		event EventHandler<DownloadFileCancelledEventArgs> DownloadFileCancelled;

		event EventHandler<ProgressOfDownloadChangedEventArgs> ProgressOfDownloadChanged;

		void DownloadFile(IDownloadTaskInfo downloadTaskInfo);
		void CancelDownloadingFile(int fileId);
		void CancelAllDownloads();
	}
}
