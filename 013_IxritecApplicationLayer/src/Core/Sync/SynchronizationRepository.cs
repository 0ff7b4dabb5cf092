/*
 * Brackets a sync run and prepares and records its state. StopApplicationLayerAsync shuts down
 * downloads, push processing and the business layer, and StartApplicationLayerAsync reopens them
 * only when a valid database exists, optionally rebuilding the session user and trip.
 * CreateSyncInfoAsync builds the request for the sync client, including the error session id and
 * message that SaveLastSyncResult stored after the previous run, so that failure is reported on
 * the next attempt. After downloaded data is processed, ClearCachesAfterDownloadDataProcessed
 * drops stale cached state and DownloadSalesFolderDocumentIfNeededAsync queues outdated sales
 * folder files. Persisted values live in application settings and are accessed under one static
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ColorPalettes;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.PushNotifications;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.Sync.Client.Core;
using Ixritec.Sync.Contract;

namespace Ixritec.ApplicationLayer.Core.Sync
{
    internal class SynchronizationRepository
	{
		#region Private constants
		/// <summary>
		/// Application-settings keys under which SaveLastSyncResult stores the last reportable
		/// error, and which CreateSyncInfoAsync reads back as request parameters.
		/// </summary>
		private const string LastSynchronizationDataErrorSessionIdKey = "LastSynchronizationDataErrorSessionId";
		private const string LastSynchronizationDataErrorDetailsKey = "LastSynchronizationDownloadBlobStatus";
		/// <summary>
		/// Appended to the device type only on the Win platform, so a device type "Tablet" is sent
		/// as "Tablet~Win~".
		/// </summary>
		private const string WinSyncDeviceTypeSuffix = "~Win~";
		#endregion

		#region Private fields
		/// <summary>
		/// Created in the constructor and used only to remove local copies of documents that no
		/// longer exist after a successful data processing.
		/// </summary>
		private readonly ISalesFolderLocalStorageService _salesFolderLocalStorageService;
        #endregion

        #region Constructor
        internal SynchronizationRepository()
		{
			_salesFolderLocalStorageService = new SalesFolderLocalStorageService();
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Order matters: downloads are cancelled, push processing is disabled, the directory data
		/// presenter is cleared and IsStarted is set to false before the business layer is stopped.
		/// The scheduler is restored and notifications are stopped only after that stop completes.
		/// </summary>
		internal async Task StopApplicationLayerAsync()
		{
			SalesFolderDownloadManager.Instance.CancelAllDownloads();
			RecommendationsDownloadManager.Instance.CancelDownloading();
			await PushNotificationService.Instance.SetAllowProcessPushNotification(false);
			ApplicationSessionContext.Instance.SetDirDataPresenter(null);
			ApplicationLayerState.IsStarted = false;

			await ApplicationLayerState.StopBusinessLayerAsync();

			CustomTaskScheduler.Restore();
			SalesFolderPresenter.StopNotification();
		}

		/// <summary>
		/// Does nothing at all when the database file is missing or fails its version check. The
		/// session user, trip, calendar, gamification and module configuration are rebuilt only
		/// when areDownloadDataProcessed is true and a synchronized user exists. The directory data
		/// presenter is then set whenever a current user exists, including one left over from
		/// before.
		/// </summary>
		internal async Task StartApplicationLayerAsync(bool areDownloadDataProcessed, bool clearCache)
		{
			if (await ExistDatabaseAsync())
			{
				CustomTaskScheduler.AllowScheduleTasks = true;
				// clearCache is passed as a lambda, so the business layer reads the captured value
				// when it evaluates the delegate.
				await ApplicationLayerState.StartBusinessLayerAsync(() => clearCache);
				ApplicationLayerState.IsStarted = true;
				await PushNotificationService.Instance.SetAllowProcessPushNotification(true);

				if (areDownloadDataProcessed)
				{
					var userRepository = new UserRepository();
					if (await userRepository.HasAnySynchronizedUser())
					{
						var currentUser = await userRepository.GetSynchronizedUser();
						await ApplicationSessionContext.Instance.SetCurrentUserAsync(currentUser);
						PushNotificationService.Instance.Connect();
						var tripPresenter = new TripPresenter();
						var currentTrip = await tripPresenter.GetRunningTripAsync();
						await ApplicationSessionContext.Instance.SetCurrentTripAsync(currentTrip);
						await CalendarDateStorage.Instance.InitAsync();
						await GamificationManager.Instance.InitializeAsync();
						await ApplicationSessionContext.Instance.InitOneCodebaseModulesConfigurationAsync();
					}
				}

				if (ApplicationSessionContext.Instance.ExistCurrentUser)
				{
					ApplicationSessionContext.Instance.SetDirDataPresenter(ApplicationSessionContext.Instance.CurrentUser);
				}
			}
		}

		/// <summary>
		/// On a failed sync the last-sync language is left untouched, so CreateSyncInfoAsync keeps
		/// sending the language of the last successful run.
		/// </summary>
		internal async Task SaveLastSyncLanguageToAppSettings(bool wasSynchronizationSuccessful)
		{
			if (wasSynchronizationSuccessful)
			{
				await ApplicationSessionContext.Instance.ApplicationLanguageManager.SaveLastSyncLanguage();
			}
		}

		/// <summary>
		/// On failure nothing is cleared. Because of the short-circuit &amp;&amp;,
		/// HasAnySynchronizedUser is not even queried on failure. On success, the colour, tile and
		/// travel-time caches are always cleared, but the user-dependent cleanup only runs when a
		/// synchronized user exists.
		/// </summary>
		internal async Task ClearCachesAfterDownloadDataProcessed(bool areDownloadDataProcessedSuccessful)
		{
			if (areDownloadDataProcessedSuccessful)
			{
				await CampaignColorManager.Instance.RemoveOldCampaignFromSettingsAsync();
				await CodelistColorManager.Instance.RemoveOldCodelistsFromSettingsAsync();
				OrderConfiguration.ClearTilesCache();
				await TravelTimeStorage.ClearCacheAsync();
			}

			var userRepository = new UserRepository();
			if (areDownloadDataProcessedSuccessful && await userRepository.HasAnySynchronizedUser())
			{
				// Uses the session's current user; the presenter is disposed as soon as the
				// document list has been passed to the local storage cleanup.
				using (var salesFolderPresenter = new SalesFolderPresenter(ApplicationSessionContext.Instance.CurrentUser))
				{
					var salesFolderDocumentsPresenter = await salesFolderPresenter.GetSalesFolderDocumentsAsync();
					await _salesFolderLocalStorageService.RemoveNotExistDocumentsAsync(salesFolderDocumentsPresenter);
				}

				ApplicationSessionContext.Instance.ApplicationModulesManager.ClearCache();
				await ActivityStepStateSettings.Instance.UpdateActivityStepRelatedObjectStatesAsync();
				await ActivitySourceColorManager.Instance.RemoveOldActivitySourceFromSettingsAsync();
				await GamificationManager.Instance.InvalidateAsync();

				// Runs last, after the module, activity and gamification caches have been
				// refreshed.
				await SalesFolderDownloadManager.Instance.UpdateStatusAfterDownloadDataProcessedAsync();
			}
		}

		/// <summary>
		/// A full sync writes into a database under the temp folder instead of the live database.
		/// </summary>
		internal async Task<SyncInfo> CreateSyncInfoAsync(Token token, SyncMode mode)
		{
			// A full sync targets TempFolder/DatabaseName, while any other mode targets
			// DatabaseFolder/DatabaseName. Both use the same file name.
			string synchronizationDatabasePath = mode == SyncMode.Full ? CreateTempDbConnectionString() : CreateConnectionString();
			var currentLanguage = await ApplicationSessionContext.Instance.ApplicationLanguageManager.GetActualLanguageAsync();
			// May be null when no language has been saved yet, and the ?. then sends a null
			// LastLanguage parameter.
			var lastSyncLanguage = ApplicationSessionContext.Instance.ApplicationLanguageManager.GetLastSyncLanguage();
			var deviceInformation = ApplicationSessionContext.Instance.DeviceInformation;
			var platformType = ApplicationSessionContext.Instance.PlatformType;
			var deviceId = deviceInformation.DeviceSerialNumber;
			var winTypePostfix = platformType == PlatformType.Win ? WinSyncDeviceTypeSuffix : string.Empty;
			var deviceType = deviceInformation.DeviceType + winTypePostfix;
			var serverPath = GetServerSynchronizationServiceUrl();
			// These two values are whatever SaveLastSyncResult last stored. They are cleared only
			// after a run whose ReturnCode is 0.
			var lastSyncSessionId = GetLastSynchronizationDataErrorSessionId();
			var lastSyncMessage = GetSaveLastSynchronizationDataErrorDetails();
			var dbPassword = await ApplicationSessionContext.Instance.DbKeyProvider.GetActualKeyAsync();

			// No server credential or client certificate is supplied, and the user is identified
			// by the token's internal id as a string.
			return new SyncInfo(synchronizationDatabasePath, dbPassword, serverPath, (ServerCredential)null,
				(ClientCertificate)null, mode, token.UserInternalId.ToString())
			{
				Parameters =
					{
						{
							"DeviceSerialNumber",
							deviceId
						},
						{"DeviceType", deviceType},
						{"UserSessionId", token.SessionId.ToString()},
						{"LastLanguage", lastSyncLanguage?.LanguageTag},
						{"CurrentLanguage", currentLanguage.LanguageTag },
						{"LastSyncSessionId", lastSyncSessionId },
                        {"LastSyncMessage", lastSyncMessage }
                    }
			};

		}

		/// <summary>
		/// Returns a file path, not a connection string: the temp folder path joined with the
		/// database file name.
		/// </summary>
		internal string CreateTempDbConnectionString()
		{
			return Path.Combine(ApplicationSessionContext.Instance.TempFolder.Path, ApplicationSessionContext.Instance.DatabaseName);
		}

		/// <summary>
		/// Returns the live database file path; this is the same path ExistDatabaseAsync looks up.
		/// </summary>
		internal string CreateConnectionString()
		{
			return Path.Combine(ApplicationSessionContext.Instance.DatabaseFolder.Path, ApplicationSessionContext.Instance.DatabaseName);
		}

		/// <summary>
		/// True only when both debug mode is on and the server base path looks like an
		/// integration-test site.
		/// </summary>
		internal bool IsSynchronizationRestricted()
		{
			return ApplicationSessionContext.Instance.DebugMode && IsTestSite();
		}

		/// <summary>
		/// Maps known ReturnCodeDetails values to fixed English messages. Any other value falls
		/// through and keeps its enum ToString() text.
		/// </summary>
		internal string ConvertReturnCodeDetailsToMessage(ReturnCodeDetails returnCodeDetails)
		{
			var message = returnCodeDetails.ToString();
			if (returnCodeDetails == ReturnCodeDetails.ErrorDetails4000)
			{
				message = "This device does not exist in central database!";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetails4001)
			{
				message = "There is no user assigned to this device!";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetails4002)
			{
				message = "User assigned to this device is not active!";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetails4003)
			{
				message = "This device is not active!";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetails4004)
			{
				message = "Only full synchronization is allowed for this device!";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetails4005)
			{
				message = "Synchronization password is not correct!";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetails4006)
			{
				message = "This device is locked and not allowed to synchronize!";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetails4007)
			{
				message = "User already synchronized to different device.!";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetails4008)
			{
				message = "The user is not assigned to any valid sales team, synchronization is not allowed!";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetailsNotCompatibleVersion)
			{
				message = "Trying to synchronize with not compatible version.";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetailsDownloadData)
			{
				message = "Problem with downloading data.";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetailsUploadData)
			{
				message = "Problem with uploading data.";
			}
			else if (returnCodeDetails == ReturnCodeDetails.ErrorDetailsNoInternetConnection)
			{
				message = "No Internet connection.";
			}
            else if (returnCodeDetails == ReturnCodeDetails.ErrorDetailsServerError)
            {
                message = "Synchronization failed due to server error.";
            }

            return message;
		}

		/// <summary>
		/// Three outcomes: (1) A session id with one of the four errors from
		/// IsErrorToSendInNexetSync stores that id and its message. (2) Otherwise, ReturnCode 0
		/// deletes both stored values. (3) Anything else keeps the previously stored pair. For
		/// example, an upload-data error followed by a password error still reports the upload
		/// error on the next sync.
		/// </summary>
		internal void SaveLastSyncResult(SynchronizationResult result)
		{
			if (result.CoreSyncResult.SessionId != null && IsErrorToSendInNexetSync(result.CoreSyncResult.ReturnCodeDetails))
			{
				var returnCodeDetailsMessage = ConvertReturnCodeDetailsToMessage(result.CoreSyncResult.ReturnCodeDetails);

				SaveLastSynchronizationDataErrorSessionId(result.CoreSyncResult.SessionId.Value);
				SaveLastSynchronizationDataErrorDetails(returnCodeDetailsMessage);
			}
			else if (result.CoreSyncResult.ReturnCode == 0)
			{
				DeleteLastSynchronizationDataErrorSessionId();
				DeleteLastSynchronizationDataErrorDetails();
			}
		}

		/// <summary>
		/// If mobile data is not allowed for blobs, a WifiAndMobile setting is downgraded to Wifi
		/// for this call only. Only file documents that are not updating and not Fresh are queued.
		/// executeBeforeDownload fires when the download manager has any documents pending, even
		/// those queued earlier. In that case the count passed can be 0.
		/// </summary>
		internal async Task DownloadSalesFolderDocumentIfNeededAsync(bool allowMobileConnectionForBlobs, Action<int> executeBeforeDownload = null)
        {
            if (ApplicationSessionContext.Instance.ExistCurrentUser)
			{
				var downloadSalesFolderDuringSynchronizationMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetDownloadSalesFolderDuringSynchronizationModeAsync();
				if (!allowMobileConnectionForBlobs && downloadSalesFolderDuringSynchronizationMode == DownloadSalesFolderDuringSynchronizationMode.WifiAndMobile)
				{
					downloadSalesFolderDuringSynchronizationMode = DownloadSalesFolderDuringSynchronizationMode.Wifi;
				}

				if (ShouldDownloadSalesFolderDocuments(downloadSalesFolderDuringSynchronizationMode))
				{
					using var salesFolderPresenter = ApplicationSessionContext.Instance.CurrentUser.SalesFolderPresenter;
					var documents = await salesFolderPresenter.GetSalesFolderDocumentsAsync();

					// Cast assumes every File-typed document is a SalesFolderFileDocument; any
					// other type would throw here.
					var files = documents.Where(x => x.DataType == SalesFolderDocumentDataType.File)
						.Cast<SalesFolderFileDocument>()
						.ToList();
					var documentsToDownload = new List<SalesFolderFileDocument>();
					foreach (var document in files)
					{
						// Only documents not already updating and not already fresh are queued.
						if (document.UpdateStatus == SalesFolderDocumentUpdateStatus.NotUpdating)
						{
							var documentStatus = await document.GetStatusAsync(false);
							if (documentStatus != SalesFolderDocumentStatus.Fresh)
							{
								documentsToDownload.Add(document);
							}
						}
					}

					if (documentsToDownload.Any())
					{
						// Called only when something was selected, so an empty list is never
						// handed to the documents collection.
						documents.UpdateDocuments(documentsToDownload);
					}

					if (SalesFolderDownloadManager.Instance.GetDocumentForUpdateCount() > 0)
					{
						executeBeforeDownload?.Invoke(documentsToDownload.Count);
					}
				}
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Case-insensitive substring test on the trimmed base path: a path containing
		/// "integrationtests_x" matches, because IndexOf returns a position other than -1.
		/// </summary>
		private bool IsTestSite()
        {
            return !(ApplicationSessionContext.Instance.ServerBasePath.TrimEnd('/')
				.IndexOf("IntegrationTests_", 0, StringComparison.CurrentCultureIgnoreCase) == -1);
        }

        /// <summary>
        /// The base path is used untrimmed here, so a trailing slash in it stays in front of
        /// "/Synchronization".
        /// </summary>
        private static string GetServerSynchronizationServiceUrl()
        {
            var serverPath = ApplicationSessionContext.Instance.ServerBasePath;
            return $"{serverPath}/Synchronization/SyncService.svc";
        }

        /// <summary>
        /// A missing file returns false without the version check, because &amp;&amp;
        /// short-circuits. The database key is still fetched first in either case.
        /// </summary>
        private async Task<bool> ExistDatabaseAsync()
        {
	        var dbInfo = new DbInfo();

	        var connectionFactory = ApplicationSessionContext.Instance.ConnectionFactory;
	        var database = await ApplicationSessionContext.Instance.DatabaseFolder.TryGetFileAsync(ApplicationSessionContext.Instance.DatabaseName);
	        var dbPassword = await ApplicationSessionContext.Instance.DbKeyProvider.GetActualKeyAsync();
			return database != null && await dbInfo.IsDbVersionValidAsync(connectionFactory, database.Path, dbPassword);
        }

		/// <summary>
		/// Only these four errors are persisted for reporting on the next sync; all other details
		/// are never stored.
		/// </summary>
		private bool IsErrorToSendInNexetSync(ReturnCodeDetails returnCodeDetails)
		{
			return returnCodeDetails == ReturnCodeDetails.ErrorDetailsDownloadData
					 || returnCodeDetails == ReturnCodeDetails.ErrorDetailsUploadData
					 || returnCodeDetails == ReturnCodeDetails.ErrorDetailsNoInternetConnection
					 || returnCodeDetails == ReturnCodeDetails.ErrorDetailsServerError;
		}

		internal static void SaveLastSynchronizationDataErrorSessionId(Guid sessionId)
		{
			SaveStringForKey(LastSynchronizationDataErrorSessionIdKey, sessionId.ToString());
		}

		internal static void SaveLastSynchronizationDataErrorDetails(string errorDetails)
		{
			SaveStringForKey(LastSynchronizationDataErrorDetailsKey, errorDetails);
		}

		internal static string GetLastSynchronizationDataErrorSessionId()
		{
			return GetStringForKey(LastSynchronizationDataErrorSessionIdKey);
		}

		internal static string GetSaveLastSynchronizationDataErrorDetails()
		{
			return GetStringForKey(LastSynchronizationDataErrorDetailsKey);
		}

		internal static void DeleteLastSynchronizationDataErrorSessionId()
		{
			DeleteStringForKey(LastSynchronizationDataErrorSessionIdKey);
		}

		internal static void DeleteLastSynchronizationDataErrorDetails()
		{
			DeleteStringForKey(LastSynchronizationDataErrorDetailsKey);
		}

		/// <summary>
		/// Each helper creates a fresh settings instance inside the shared lock, so save, read and
		/// delete on these keys never interleave within the process.
		/// </summary>
		private static void SaveStringForKey(string key, string value)
		{
			lock (_syncKey)
			{
				var applicationSettingsFactory = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();

				applicationSettingsFactory.SetSettingAsString(key, value);
			}
		}

		private static string GetStringForKey(string key)
		{
			string result = null;

			lock (_syncKey)
			{
				var applicationSettingsFactory = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();

				result = applicationSettingsFactory.GetSettingAsString(key);
			}

			return result;
		}

		private static void DeleteStringForKey(string key)
		{
			lock (_syncKey)
			{
				var applicationSettingsFactory = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
				applicationSettingsFactory.DiscardSetting(key);
			}
		}

		/// <summary>
		/// Mode All returns false without touching the network. Otherwise the network must be
		/// available, and either the mode is WifiAndMobile or it is Wifi on a non-mobile profile.
		/// Any other mode yields false. The connectivity object is disposed after the check.
		/// </summary>
		private bool ShouldDownloadSalesFolderDocuments(DownloadSalesFolderDuringSynchronizationMode mode)
		{
			bool result = false;
			if (mode != DownloadSalesFolderDuringSynchronizationMode.All)
            {
				using (INetworkConnectivity connectivity = ApplicationSessionContext.Instance.NetworkConnectivityFactory.Create())
                {
					result = connectivity.GetIsNetworkAvailable()
                        && ((mode == DownloadSalesFolderDuringSynchronizationMode.WifiAndMobile)
                        || (mode == DownloadSalesFolderDuringSynchronizationMode.Wifi
                            && !connectivity.IsMobileDataConnectionProfile));
                }
            }
			return result;
        }
        #endregion

        #region Internal fields
        /// <summary>
        /// Static and shared by all instances, with a single slot: after one caller waits on it,
        /// others block until that caller releases it.
        /// </summary>
        internal static SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1);
        #endregion

        #region Private fields
        /// <summary>
        /// Lock object shared by the three static settings helpers.
        /// </summary>
        private static readonly object _syncKey = new object();
        #endregion
    }
}
