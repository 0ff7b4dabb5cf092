/*
 * Raised when a cancel finds no queued download, for one id or for all.
 */
using System;

namespace Ixritec.SalesFolderService.Client.DownloadManaging
{
	public class CancelFileNotFoundException : Exception
	{
		public CancelFileNotFoundException(string message) : base(message)
		{
		}
	}
}
