/*
 * Event data for a download that ended without cancellation; Exception holds the caught failure,
 * or null when no error was caught.
 */
using System;
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;

namespace Ixritec.SalesFolderService.Client.DownloadManaging
{
	public class DownloadFileFinishedEventArgs : EventArgs
	{
		public DownloadFileFinishedEventArgs(DownloadFileInfo downloadFileInfo, Exception exception)
		{
			DownloadFileInfo = downloadFileInfo;
			Exception = exception;
		}

		public DownloadFileInfo DownloadFileInfo { get; set; }

		public Exception Exception { get; set; }
	}
}
