/*
 * Carries everything one download needs: the file info, storage root, server address, session, and
 * the basic-auth and certificate details passed on to the sales folder.
 */
using DalleZo.AndroidServices.Core;

namespace Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting
{
	public class DownloadTaskInfo : IDownloadTaskInfo
	{
		private readonly DownloadFileInfo _fileInfo;
		private readonly string _storageRoot;
		private readonly string _serverUri;
		private readonly UserSessionId _sessionId;
		private readonly string _basicAuthLogin;
		private readonly string _basicAuthPassword;
		private readonly string _certificateAlias;
		/// <summary>
		/// The only mutable state: it starts as Waiting and can only move to InProgress, and
		/// DownloadManagerStore reads it to decide how a cancel is handled.
		/// </summary>
		private DownloadTaskStatus _downloadTaskStatus;

		public DownloadTaskInfo(DownloadFileInfo fileInfo, string storageRoot, string serverUri, UserSessionId sessionId, string basicAuthLogin, string basicAuthPassword, string certificateAlias)
		{
			_fileInfo = fileInfo;
			_storageRoot = storageRoot;
			_serverUri = serverUri;
			_sessionId = sessionId;
			_basicAuthLogin = basicAuthLogin;
			_basicAuthPassword = basicAuthPassword;
			_certificateAlias = certificateAlias;
			_downloadTaskStatus = DownloadTaskStatus.Waiting;
		}

		public DownloadFileInfo FileInfo
		{
			get { return _fileInfo; }
		}

		public string StorageRoot
		{
			get { return _storageRoot; }
		}

		public string ServerUri
		{
			get { return _serverUri; }
		}

		public UserSessionId SessionId
		{
			get { return _sessionId; }
		}

		public string BasicAuthLogin
		{
			get { return _basicAuthLogin; }
		}

		public string BasicAuthPassword
		{
			get { return _basicAuthPassword; }
		}

		public string CertificateAlias
		{
			get { return _certificateAlias; }
		}

		public DownloadTaskStatus Status
		{
			get { return _downloadTaskStatus; }
		}

		/// <summary>
		/// The store calls this as the task is handed to the executor, and no member sets the
		/// status back to Waiting.
		/// </summary>
		public void ChangeStatusToInProgress()
		{
			_downloadTaskStatus = DownloadTaskStatus.InProgress;
		}
	}
}
