/*
 * Lifecycle of a queued task: Waiting until started, then InProgress.
 */
namespace Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting
{
	public enum DownloadTaskStatus
	{
		InProgress,
		Waiting
	}
}
