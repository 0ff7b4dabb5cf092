/*
 * Outcome of one executor run: the file, whether Download reported cancellation, and the caught
 * exception, which is null when none was thrown.
 */
using System;

namespace Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting
{
	public class DownloadTaskFinishedEventArgs : EventArgs
	{
		public DownloadTaskFinishedEventArgs(DownloadFileInfo downloadFileInfo, bool cancelled, Exception downloadTaskException)
		{
			DownloadFileInfo = downloadFileInfo;
			Cancelled = cancelled;
			Exception = downloadTaskException;
		}

		public DownloadFileInfo DownloadFileInfo { get; set; }
		public bool Cancelled { get; set; }
		public Exception Exception { get; set; }
	}
}
