/*
 * Starts a download task in the background and reports its progress and its finish, including
 * cancellation, through events.
 */
using System;

namespace Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting
{
	public interface IDownloadTaskExecutor
	{
		event EventHandler<DownloadTaskFinishedEventArgs> DownloadTaskFinished;

		event EventHandler<ProgressOfDownloadTaskChangedEventArgs> ProgressOfDownloadTaskChanged;

		void Start(IDownloadTaskInfo downloadTaskInfo);
		void Cancel();
	}
}
