/*
 * Raised when a file id is queued while it is already waiting or downloading.
 */
using System;

namespace Ixritec.SalesFolderService.Client.DownloadManaging
{
	public class DownloadFileAlreadyDownloadingException : Exception
	{
		public DownloadFileAlreadyDownloadingException(string message) : base(message)
		{
		}
	}
}
