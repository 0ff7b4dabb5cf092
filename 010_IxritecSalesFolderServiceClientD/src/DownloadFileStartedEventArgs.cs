/*
 * Event data naming the file whose download is about to be handed to the executor.
 */
using System;
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;

namespace Ixritec.SalesFolderService.Client.DownloadManaging
{
	public class DownloadFileStartedEventArgs : EventArgs
	{
		public DownloadFileStartedEventArgs(DownloadFileInfo downloadFileInfo)
		{
			DownloadFileInfo = downloadFileInfo;
		}

		public DownloadFileInfo DownloadFileInfo { get; set; }
	}
}
