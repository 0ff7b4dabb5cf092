/*
 * An exported Android service that takes download, cancel and remove requests as start intents,
 * passes each through the action factory and executor, and reports outcomes as end broadcasts.
 * OnCreate builds one download manager, both action stores, the factory and the executor, and they
 * share that state for the service's lifetime. Download results come in later through the
 * manager's events. The first started download puts the service in the foreground and takes the
 * wake and Wi-Fi locks. Each finished or cancelled file looks up the requesting id and broadcasts
 * its result. The last finished download releases the locks, leaves the foreground and stops the
 * service.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net.Wifi;
using Android.OS;
using System;
using System.Net;
using Ixritec.SalesFolderService.Client.Core;
using Ixritec.SalesFolderService.Client.DownloadManaging;
using Ixritec.SalesFolderService.Client.DownloadManaging.DownloadTaskExecuting;
using Ixritec.SalesFolderService.Client.DownloadManaging.Store;
using Ixritec.SalesFolderService.Client.MonoAndroid.IntentMandatoryParamsChecking;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionCreating;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Cancelling;
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Downloading;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.SalesFolderService.Client.MonoAndroid
{
    [Service(Exported = true, Name = "ixritec.salesfolderservice.client.monoandroid.SalesFolderService",
             ForegroundServiceType = ForegroundService.DataSync)]
    public class SalesFolderService : Service
    {
        private const string ServiceName = "SalesFolder";
        private const int IgnoreDownloadProgressInMiliseconds = 300;
        private PowerManager.WakeLock? wakeLock;
        private WifiManager.WifiLock? wifiLock;
        private Java.Security.IPrivateKey? privateKey;
        private IDownloadManager? downloadManager;
        private IDownloadActionStore? downloadActionStore;
        private ICancelActionStore? cancelActionStore;
        private ISalesFolderActionFactory? salesFolderActionFactory;
        private ISalesFolderActionExecutor? salesFolderActionExecutor;
        private DateTime lastDownloadProgressChanged;
        /// <summary>
        /// Holds the last non-empty notification description seen on any start intent. The
        /// foreground notification uses it when the first download starts.
        /// </summary>
        private string? notificationDescription;
        private AndroidLogger _logger;
        private ExplicitBroadcastSender _explicitBroadcastSender;
        public SalesFolderService()
        {
            // Built in the constructor with this service as its context, so it is ready before
            // OnCreate runs.
            _explicitBroadcastSender = new ExplicitBroadcastSender(this);
        }
        public override void OnCreate()
        {
            base.OnCreate();

            this.lastDownloadProgressChanged = DateTime.Now;
            var powerManager = (PowerManager)GetSystemService(PowerService);
            var wifiManager = (WifiManager)GetSystemService(WifiService);
            // Both locks are only created here. FirstDownloadFileStarted acquires them and
            // LastDownloadFileFinished releases them, so the two calls must stay paired.
            this.wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "Ixritec SalesFolder Wake Lock");
            this.wifiLock = wifiManager.CreateWifiLock(WifiMode.FullHighPerf, "Ixritec SalesFolder Wifi Lock");
            var androidServicesEnvironment = new AndroidServicesEnvironment(ServiceName, LogLevel.Trace);
            IFolder tmpFolder = androidServicesEnvironment.GetTempFolder();
            this._logger = androidServicesEnvironment.GetLogger(ServiceName);
            // A single download manager serves the whole service, running tasks through
            // SalesFolder and given the environment's temp folder path.
            this.downloadManager = new DownloadManager(new DownloadManagerStore(),
                                  new DownloadTaskExecutor(new SalesFolder(new AndroidNetworkClientFactory(),
                                  new AndroidClientCertificateFactory(this)),
                                  tmpFolder.Path));

            // The handlers are attached here, and Android calls OnCreate before any start request
            // reaches OnStart.
            this.downloadManager.FirstDownloadFileStarted += FirstDownloadFileStarted;
            this.downloadManager.LastDownloadFileFinished += LastDownloadFileFinished;
            this.downloadManager.DownloadFileFinished += DownloadFileFinished;
            this.downloadManager.DownloadFileCancelled += DownloadFileCancelled;
            this.downloadActionStore = new DownloadActionStore();
            this.cancelActionStore = new CancelActionStore();

            // The factory gets the same store instances that the event handlers read. A request id
            // stored when a download or cancel starts is therefore the one the handlers find when
            // the manager reports back.
            this.salesFolderActionFactory = new SalesFolderActionFactory(_logger,
                                                                         downloadActionStore,
                                                                         cancelActionStore,
                                                                         downloadManager);
            this.salesFolderActionExecutor = new SalesFolderActionExecutor(_logger, this, new IntentMandatoryParamsChecker());
        }
        public override IBinder? OnBind(Intent? intent)
        {
            return null;
        }
        public override void OnStart(Intent? intent, int startId)
        {
            _logger.LogNotice($"OnStart intent.Action: {(intent != null ? intent.Action : "null intent")}");
            if (intent != null)
            {
                // The description is saved before the action runs, so it is already in place when
                // a download starts.
                SaveNotificationInfo(intent);
                string action = intent.Action;
                // An action string the factory does not know gives null, and that null is passed
                // to the executor unchanged.
                var salesFolderAction = salesFolderActionFactory.Create(action);
                salesFolderActionExecutor.Execute(salesFolderAction, intent);

            }
            else
            {
                // A null intent is handled like a finished cancel: the service reports CancelOk
                // without a request id, leaves the foreground and stops itself.
                _logger.LogNotice("OnStart with null intent");
                var endBroadcastInfo = new EndBroadcastInfo(BroadcastAction.CancelEnd)
                {
                    ReturnCode = ReturnCode.CancelOk
                };

                this.SendEndBroadcast(endBroadcastInfo);

                StopForegroundService();
                this.StopSelf();
            }
        }
        /// <summary>
        /// Raised for the first download to start. It shows the foreground notification and takes
        /// both locks, which LastDownloadFileFinished releases.
        /// </summary>
        private void FirstDownloadFileStarted(object? sender, EventArgs e)
        {
            StartForegroundService(notificationDescription);
            this.wakeLock.Acquire();
            this.wifiLock.Acquire();
        }

        private void LastDownloadFileFinished(object? sender, EventArgs e)
        {
            _logger.LogNotice("LastDownloadFileFinished");
            this.wifiLock.Release();
            this.wakeLock.Release();
            GC.KeepAlive(this.privateKey);
            StopForegroundService();
            // Stops the whole service once the manager reports that its last download has
            // finished.
            this.StopSelf();
        }

        /// <summary>
        /// Because the handler is async void, the event raiser cannot observe an exception thrown
        /// after the await.
        /// </summary>
        private async void DownloadFileFinished(object? sender, DownloadFileFinishedEventArgs args)
        {
            _logger.LogNotice($"salesFolderService DownloadFileFinished -> fileId: {args.DownloadFileInfo.Id}");
            // The request id is read and its entry removed before broadcasting. GetActionId throws
            // if no id was stored for this file id.
            var intentId = this.downloadActionStore.GetActionId(args.DownloadFileInfo.Id);
            this.downloadActionStore.Remove(args.DownloadFileInfo.Id);
            EndBroadcastInfo endBroadcastInfo;
            if (args.Exception != null)
            {
                this._logger.LogNotice($"DownloadFileFinished -> exception: {args.Exception.Message}, fileId: {args.DownloadFileInfo.Id}");
                endBroadcastInfo = CreateFailedDownloadEndBroadcastInfo(intentId, args.Exception);
            }
            else
            {
                endBroadcastInfo = CreateSuccessfullDownloadEndBroadcastInfo(intentId);
            }

            SendEndBroadcast(endBroadcastInfo);

            // A network error goes on to cancel all other downloads and clear both stores, after
            // this file's own failure has been broadcast.
            if (endBroadcastInfo.ReturnCode == ReturnCode.DownloadNetworError)
            {
                _logger.LogNotice("DownloadFileFinished -> network error");
                HandleNetworkError();
            }
            else if(endBroadcastInfo.ReturnCode == ReturnCode.DownloadOk)
            {
                // Only a successful download is reported to SalesFolderFileDownloadedAsync with
                // the file id.
                await REMUI.Android.Lib.Infrastructure.RemuiExternalCommunication.SalesFolderFileDownloadedAsync(args.DownloadFileInfo.Id);                
            }
        }

        private void DownloadFileCancelled(object? sender, DownloadFileCancelledEventArgs args)
        {
            // The CancelEnd broadcast is addressed to the id stored in the cancel store for this
            // file, and that entry is then removed.
            var intentId = cancelActionStore.GetActionId(args.DownloadFileInfo.Id);
            cancelActionStore.Remove(args.DownloadFileInfo.Id);

            var endBroadcastInfo = new EndBroadcastInfo(BroadcastAction.CancelEnd)
            {
                IntentId = intentId,
                ReturnCode = ReturnCode.CancelOk
            };

            SendEndBroadcast(endBroadcastInfo);

        }
        private void SaveNotificationInfo(Intent intent)
        {
            // Only a non-empty description replaces the saved one. A request without a description
            // keeps the previous text.
            if (IntentContainsNotificationInfo(intent))
            {
                this.notificationDescription = intent.GetStringExtra(ServiceStartExtraDataName.NotificationDescription);
            }
        }

        private static Boolean IntentContainsNotificationInfo(Intent intent)
        {
            return !string.IsNullOrEmpty(intent.GetStringExtra(ServiceStartExtraDataName.NotificationDescription));
        }
        /// <summary>
        /// StartForeground needs a notification. The shared notifications manager builds it for the
        /// data sync service type with the given description.
        /// </summary>
        private void StartForegroundService(string? notificationDescription)
        {
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            Notification notification = AndroidServicesNotificationsManager.Instance.GetUpdatedNotification(this,
                                                                                                             notificationManager,
                                                                                                             AndroidServiceType.DataSync,
                                                                                                             true,
                                                                                                             notificationDescription,
                                                                                                             _logger);
            StartForeground(AndroidServicesNotificationsManager.Instance.NotificationId, notification);
        }
        private void StopForegroundService()
        {
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            Notification notification = AndroidServicesNotificationsManager.Instance.GetUpdatedNotification(this,
                                                                                                             notificationManager,
                                                                                                             AndroidServiceType.DataSync,
                                                                                                             false,
                                                                                                             null,
                                                                                                             _logger);
            // If the shared notifications manager says its notification must stay visible, the
            // service stays in the foreground with the refreshed notification. Otherwise it leaves
            // the foreground, and StopForeground(true) also removes the notification.
            if (AndroidServicesNotificationsManager.Instance.MustNotificationRemainVisible())
            {
                StartForeground(AndroidServicesNotificationsManager.Instance.NotificationId, notification);
            }
            else
            {
                StopForeground(true);
            }
        }
        /// <summary>
        /// Uses the same intent layout as the executor's SendEndBroadcast: the return code and
        /// request id are always added, and details only when non-empty.
        /// </summary>
        private void SendEndBroadcast(EndBroadcastInfo endBroadcastInfo)
        {
            _logger.LogNotice($"SendEndBroadcast -> {endBroadcastInfo.ReturnCode}, action: {endBroadcastInfo.Action}");
            var intent = new Intent(endBroadcastInfo.Action);
            intent.PutExtra(BroadcastExtraDataName.ReturnCode, endBroadcastInfo.ReturnCode);
            intent.PutExtra(BroadcastExtraDataName.IntentId, endBroadcastInfo.IntentId);
            if (AreThereReturnDetails(endBroadcastInfo.ReturnCodeDetails))
            {
                intent.PutExtra(BroadcastExtraDataName.ReturnCodeDetails, endBroadcastInfo.ReturnCodeDetails);
            }
            _explicitBroadcastSender.Send(intent);
        }
        
        /// <summary>
        /// Details are null, so SendEndBroadcast adds no details extra.
        /// </summary>
        private static EndBroadcastInfo CreateSuccessfullDownloadEndBroadcastInfo(string? intentId)
        {
            return new EndBroadcastInfo(BroadcastAction.DownloadEnd)
            {
                IntentId = intentId,
                ReturnCode = ReturnCode.DownloadOk,
                ReturnCodeDetails = null
            };
        }

        private static EndBroadcastInfo CreateFailedDownloadEndBroadcastInfo(string? intentId, Exception exception)
        {
            // Example: a NetworkCommunicationException with HTTP 404 gives DownloadFileNotFound
            // (100). The same exception with any other status, or none, gives DownloadNetworError
            // (500). Core's NetworkErrorException also gives 500, and any other exception stays
            // DownloadFailed (999).
            int returnCode = ReturnCode.DownloadFailed;
            if (exception is NetworkCommunicationException)
            {
                returnCode = ReturnCode.DownloadNetworError;
                NetworkCommunicationException networkCommunicationException = (NetworkCommunicationException)exception;
                if (networkCommunicationException.HttpStatusCode != null)
                {
                    if (networkCommunicationException.HttpStatusCode == (int)HttpStatusCode.NotFound)
                    {
                        returnCode = ReturnCode.DownloadFileNotFound;
                    }
                }
            }
            else if (exception is Ixritec.SalesFolderService.Client.Core.NetworkErrorException)
            {
                returnCode = ReturnCode.DownloadNetworError;
            }

            return new EndBroadcastInfo(BroadcastAction.DownloadEnd)
            {
                IntentId = intentId,
                ReturnCode = returnCode,
                ReturnCodeDetails = exception.ToString()
            };
        }
      
        /// <summary>
        /// Cancels every download in the manager and clears all pending request ids in both stores.
        /// It then sends one CancelEnd with CancelOk and no request id, so receivers get no
        /// per-request reply for the dropped entries.
        /// </summary>
        private void HandleNetworkError()
        {
            downloadManager.CancelAllDownloads();
            this.cancelActionStore.RemoveAll();
            this.downloadActionStore.RemoveAll();
            var endBroadcastInfo = new EndBroadcastInfo(BroadcastAction.CancelEnd)
            {
                ReturnCode = ReturnCode.CancelOk
            };

            this.SendEndBroadcast(endBroadcastInfo);
        }

        private static Boolean AreThereReturnDetails(string? returnDetails)
        {
            return !string.IsNullOrEmpty(returnDetails);
        }
    }
}
