/*
 * Event data naming the file whose download was cancelled, whether it was still waiting or already
 * running.
 */
using System;
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;

namespace Ixritec.SalesFolderService.Client.DownloadManaging
{
	public class DownloadFileCancelledEventArgs : EventArgs
	{
		public DownloadFileCancelledEventArgs(DownloadFileInfo downloadFileInfo)
		{
			DownloadFileInfo = downloadFileInfo;
		}

		public DownloadFileInfo DownloadFileInfo { get; set; }
	}
}
