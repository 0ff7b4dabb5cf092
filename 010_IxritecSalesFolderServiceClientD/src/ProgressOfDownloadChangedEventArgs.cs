/*
 * Progress that DownloadManager passes on to its subscribers, copied from the executor's progress
 * data: the file, the processed length and the total length, from which a percentage can be
 * computed.
 */
using System;
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;

namespace Ixritec.SalesFolderService.Client.DownloadManaging
{
	public class ProgressOfDownloadChangedEventArgs : EventArgs
	{
		public ProgressOfDownloadChangedEventArgs(DownloadFileInfo downloadFileInfo, long processedLength, long totalLength)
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
