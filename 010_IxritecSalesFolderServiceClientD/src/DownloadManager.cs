/*
 * Queues file downloads by id and runs them one at a time through the executor, turning its finish
 * and progress reports into the public events. DownloadFile adds a task to the store and starts
 * work only when the store was empty. After that, each DownloadTaskFinished callback removes the
 * finished task and starts the next one, so the store holds the running task plus the waiting
 * ones. FirstDownloadFileStarted and LastDownloadFileFinished bracket each stretch from an empty
 * store back to an empty one. Cancelling depends on the task's status: a waiting task is dropped
 * at once, and a running one is stopped through the executor and reported when it finishes.
 */
using System;
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;
using Ixritec.SalesFolderService.Client.DownloadManaging.Store;

namespace Ixritec.SalesFolderService.Client.DownloadManaging
{
	public class DownloadManager : IDownloadManager
	{
		public event EventHandler FirstDownloadFileStarted;

		public event EventHandler LastDownloadFileFinished;

		public event EventHandler<DownloadFileStartedEventArgs> DownloadFileStarted;

		public event EventHandler<DownloadFileFinishedEventArgs> DownloadFileFinished;

		public event EventHandler<DownloadFileCancelledEventArgs> DownloadFileCancelled;

		public event EventHandler<ProgressOfDownloadChangedEventArgs> ProgressOfDownloadChanged;

		private readonly IDownloadManagerStore downloadManagerStore;
		private readonly IDownloadTaskExecutor downloadTaskExecutor;

		public DownloadManager(IDownloadManagerStore downloadManagerStore, IDownloadTaskExecutor downloadTaskExecutor)
		{
			this.downloadManagerStore = downloadManagerStore;
			this.downloadTaskExecutor = downloadTaskExecutor;

			// These subscriptions last for the manager's lifetime and are what advance the queue;
			// without them only the first task would ever start.
			downloadTaskExecutor.DownloadTaskFinished += DownloadTaskFinished;
			downloadTaskExecutor.ProgressOfDownloadTaskChanged += ProgressOfDownloadTaskChanged;
		}

		public void DownloadFile(IDownloadTaskInfo downloadTaskInfo)
		{
			int fileId = downloadTaskInfo.FileInfo.Id;

			// Any id still in the store, waiting or running, is rejected with
			// DownloadFileAlreadyDownloadingException.
			EnsureThatFileNotDownloading(fileId);

			// Emptiness is read before Add, so a call made while a download runs only queues its
			// task, and the running task's finish starts it later.
			bool isStoreEmpty = downloadManagerStore.IsEmpty();

			downloadManagerStore.Add(fileId, downloadTaskInfo);

			if (isStoreEmpty)
			{
				InvokeFirstDownloadFileStartedEvent();

				DownloadStart();
			}
		}

		public void CancelDownloadingFile(int fileId)
		{
			if (downloadManagerStore.ContainsFile(fileId))
			{
				// A running task is not removed here: the executor reports it through
				// DownloadTaskFinished, which raises DownloadFileCancelled and then removes it.
				if (downloadManagerStore.IsDownloadFileInProgress(fileId))
				{
					CancelInProgressDownloadFile();
				}
				else
				{
					CancelWaitingDownloadFile(fileId);
				}
			}
			else
			{
				throw new CancelFileNotFoundException($"Cancel file id: {fileId} not found.");
			}
		}

		public void CancelAllDownloads()
		{
			if (downloadManagerStore.IsEmpty())
			{
				throw new CancelFileNotFoundException("Cancel file not found.");
			}

			// Stops the running download and drops every queued task, and waiting tasks get no
			// DownloadFileCancelled event. With DownloadManagerStore, the later finish callback's
			// Remove does nothing, and it then finds an empty store and raises
			// LastDownloadFileFinished.
			downloadTaskExecutor.Cancel();
			downloadManagerStore.RemoveAll();
		}

		private void EnsureThatFileNotDownloading(int fileId)
		{
			if (downloadManagerStore.ContainsFile(fileId))
			{
				throw new DownloadFileAlreadyDownloadingException("File is already being downloaded.");
			}
		}

		private void DownloadStart()
		{
			IDownloadTaskInfo downloadTaskInfo = downloadManagerStore.GetDownloadParamsToProcess();
			int fileId = downloadTaskInfo.FileInfo.Id;

			InvokeDownloadFileStartedEvent(downloadTaskInfo.FileInfo);

			downloadManagerStore.ChangeStatusToInProgress(fileId);
			downloadTaskExecutor.Start(downloadTaskInfo);
		}

		private void CancelInProgressDownloadFile()
		{
			downloadTaskExecutor.Cancel();
		}

		private void ProcessNextDownloadTask()
		{
			if (downloadManagerStore.IsEmpty() == false)
			{
				DownloadStart();
			}
			else
			{
				InvokeLastDownloadFileFinishedEvent();
			}
		}

		private void CancelWaitingDownloadFile(int fileId)
		{
			DownloadFileInfo downloadFileInfo = downloadManagerStore.GetDownloadFileInfo(fileId);

			downloadManagerStore.Remove(downloadFileInfo.Id);

			InvokeDownloadFileCancelledEvent(downloadFileInfo);
		}

		private void DownloadTaskFinished(object sender, DownloadTaskFinishedEventArgs args)
		{
			if (args.Cancelled)
			{
				InvokeDownloadFileCancelledEvent(args.DownloadFileInfo);
			}
			else
			{
				InvokeDownloadFileFinishedEvent(args.DownloadFileInfo, args.Exception);
			}

			// Removal must come before ProcessNextDownloadTask; otherwise the finished task would
			// keep the store non-empty and could be picked again.
			downloadManagerStore.Remove(args.DownloadFileInfo.Id);

			ProcessNextDownloadTask();
		}

		private void ProgressOfDownloadTaskChanged(object sender, ProgressOfDownloadTaskChangedEventArgs args)
		{
			InvokeProgressOfDownloadChangedEvent(args.DownloadFileInfo, args.ProcessedLength, args.TotalLength);
		}

		private void InvokeDownloadFileStartedEvent(DownloadFileInfo fileInfo)
		{
			DownloadFileStarted?.Invoke(this, new DownloadFileStartedEventArgs(fileInfo));
		}

		private void InvokeFirstDownloadFileStartedEvent()
		{
			FirstDownloadFileStarted?.Invoke(this, EventArgs.Empty);
		}

		private void InvokeLastDownloadFileFinishedEvent()
		{
			LastDownloadFileFinished?.Invoke(this, EventArgs.Empty);
		}

		private void InvokeDownloadFileCancelledEvent(DownloadFileInfo downloadFileInfo)
		{
			DownloadFileCancelled?.Invoke(this, new DownloadFileCancelledEventArgs(downloadFileInfo));
		}

		private void InvokeDownloadFileFinishedEvent(DownloadFileInfo downloadFileInfo, Exception exception)
		{
			DownloadFileFinished?.Invoke(this, new DownloadFileFinishedEventArgs(downloadFileInfo, exception));
		}

		private void InvokeProgressOfDownloadChangedEvent(DownloadFileInfo downloadFileInfo, long processedLength, long totalLength)
		{
			ProgressOfDownloadChanged?.Invoke(this, new ProgressOfDownloadChangedEventArgs(downloadFileInfo, processedLength, totalLength));
		}
	}
}
