/*
 * Progress of the running download as raised by the executor: the processed length out of the
 * total length, with the file info parsed from the reported name.
 */
using System;

namespace Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting
{
	public class ProgressOfDownloadTaskChangedEventArgs : EventArgs
	{
		public ProgressOfDownloadTaskChangedEventArgs(DownloadFileInfo downloadFileInfo, long processedLength, long totalLength)
		{
			DownloadFileInfo = downloadFileInfo;
			ProcessedLength = processedLength;
			TotalLength = totalLength;
		}

		public DownloadFileInfo DownloadFileInfo { get; set; }
		public long ProcessedLength { get; set; }
		public long TotalLength { get; set; }
	}
}
