/*
 * Runs a download task on a new thread, streaming the file from the sales folder into a temp file
 * and then moving it into storage. ProcessDownloadTask subscribes to the sales folder's progress
 * and blocks in Download. On success it hands the move to the dispatcher; on cancellation it
 * deletes the temp file. Progress is forwarded as ProgressOfDownloadTaskChanged, and each run ends
 * with one DownloadTaskFinished carrying the cancel flag and any caught exception. Cancel only
 * asks the sales folder to stop, and the thread learns the outcome from Download's result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.SalesFolderService.Client.Core;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication;

namespace Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting
{
	public class DownloadTaskExecutor : IDownloadTaskExecutor
	{
		public event EventHandler<DownloadTaskFinishedEventArgs> DownloadTaskFinished;

		public event EventHandler<ProgressOfDownloadTaskChangedEventArgs> ProgressOfDownloadTaskChanged;

		private readonly ISalesFolder _salesFolder;
		private readonly string _tempFolder;
		private Thread _downloadThread;

		public DownloadTaskExecutor(ISalesFolder salesFolder, string tempFolder)
		{
			_salesFolder = salesFolder;
			_tempFolder = tempFolder;
		}

		public void Start(IDownloadTaskInfo downloadTaskInfo)
		{
			_downloadThread = new Thread(() => ProcessDownloadTask(downloadTaskInfo));
			_downloadThread.Start();
		}

		public void Cancel()
		{
			// Whether this stopped anything shows only through Download's return value; true is
			// reported as Cancelled rather than as a failure.
			_salesFolder.CancelDownlad();
		}

		private async void ProcessDownloadTask(IDownloadTaskInfo downloadTaskInfo)
		{
			Exception downloadTaskException = null;
			DownloadFileInfo downloadFileInfo = downloadTaskInfo.FileInfo;
			// The temp name is FullNameWithoutId inside the temp folder, and FileMode.Create below
			// overwrites any leftover file of that name.
			string tempFile = Path.Combine(_tempFolder, downloadFileInfo.FullNameWithoutId);
			bool isCancelled = false;

			try
			{
				CreateFolder(_tempFolder);

				bool success;

				using (FileStream fileStream = new FileStream(tempFile, FileMode.Create))
				{
					SalesFolderParams salesFolderParams = CreateSalesFolderParams(downloadTaskInfo, fileStream);

					// Removed before subscribing, so only one subscription exists however many
					// downloads run on this executor.
					_salesFolder.ProgressOfDownloadChanged -= ProgressOfDownloadChanged;
					_salesFolder.ProgressOfDownloadChanged += ProgressOfDownloadChanged;

					isCancelled = _salesFolder.Download(salesFolderParams);

					success = isCancelled == false;
				}

				// Runs after the using block has closed the stream, so the temp file can be moved
				// or deleted.
				await ProcessFinishedDownloadTaskAsync(tempFile, success, downloadTaskInfo);
			}
			catch (Exception exception)
			{
				// isCancelled keeps whatever Download returned, so a failure before it returned is
				// reported as not cancelled, with this exception.
				downloadTaskException = exception;

				RemoveFailedDownloadTempFile(tempFile);
			}
			finally
			{
				// Invoked without a null check, so a handler must be attached before Start;
				// DownloadManager attaches one in its constructor.
				DownloadTaskFinished.Invoke(this, new DownloadTaskFinishedEventArgs(downloadTaskInfo.FileInfo, isCancelled,
					downloadTaskException));
			}
		}

		private static void CreateFolder(string tempFolder)
		{
			if (Directory.Exists(tempFolder) == false)
			{
				Directory.CreateDirectory(tempFolder);
			}
		}

		private SalesFolderParams CreateSalesFolderParams(IDownloadTaskInfo downloadTaskInfo, FileStream fileStream)
		{
			IUserCredentials userCredentials = new UserCredentials(downloadTaskInfo.SessionId);

			return new SalesFolderParams(downloadTaskInfo.FileInfo.FullFileName, downloadTaskInfo.ServerUri, userCredentials, fileStream)
			{
				BasicAuthLogin = downloadTaskInfo.BasicAuthLogin,
				BasicAuthPassword = downloadTaskInfo.BasicAuthPassword,
				ClientCertificateAlias = downloadTaskInfo.CertificateAlias
			};
		}

		private void ProgressOfDownloadChanged(object sender, SalesFolderProgressChangedEventArgs args)
		{
			// The reported file name is parsed in the id_updated_name form, so a name not in that
			// form throws in DownloadFileInfo.
			ProgressOfDownloadTaskChanged.Invoke(this, new ProgressOfDownloadTaskChangedEventArgs(new DownloadFileInfo(args.FileName), args.ProcessedLength, args.TotalLength));
		}

		private static Tuple<string, string> GetDestinationForDownloadFile(IDownloadTaskInfo downloadTaskInfo)
		{
			DownloadFileInfo downloadFileInfo = downloadTaskInfo.FileInfo;
			// The destination is StorageRoot/<id>/FullNameWithoutId; for example, id 42 gives the
			// folder StorageRoot/42 with v7_my_report.pdf inside it.
			string destinationFolder = Path.Combine(downloadTaskInfo.StorageRoot, downloadFileInfo.Id.ToString(CultureInfo.InvariantCulture));
			string destinationFile = Path.Combine(destinationFolder, downloadFileInfo.FullNameWithoutId);

			return new Tuple<string, string>(destinationFolder, destinationFile);
		}

		private static async Task ProcessFinishedDownloadTaskAsync(string tempFile, bool isFileDownloaded, IDownloadTaskInfo downloadTaskInfo)
		{
			if (isFileDownloaded)
			{
				Tuple<string, string> destination = GetDestinationForDownloadFile(downloadTaskInfo);

				await SalesFolderDispatcher.Instance.DispatchSaveFileAsync(SaveSalesFolderDocumentAsync, tempFile, destination.Item1, destination.Item2);
			}
			else
			{
				File.Delete(tempFile);
			}
		}

		private static void SaveSalesFolderDocumentAsync(string tempFile, string destinationFolder, string destinationFile)
		{
			// Every file in the id's folder is deleted before the move, so only the newly
			// downloaded file remains among its files; subfolders are left alone.
			ClearFolder(destinationFolder);
			CreateFolder(destinationFolder);

			File.Move(tempFile, destinationFile);
		}

		private static void RemoveFailedDownloadTempFile(string tempFile)
		{
			if (File.Exists(tempFile))
			{
				File.Delete(tempFile);
			}
		}

		private static void ClearFolder(string folder)
		{
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder))
				{
					File.Delete(file);
				}
			}
		}
	}
}
