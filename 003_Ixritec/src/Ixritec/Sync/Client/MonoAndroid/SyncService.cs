/*
 * Runs synchronization as an exported foreground data-sync Android service. Each start command
 * re-initialises the shared AndroidSync singleton with this service, then dispatches on the
 * intent's action to the matching AndroidSync operation or status broadcast. A restart with no
 * intent processes pending upload packages, the same work SyncNetworkWorker does. The service
 * itself only routes and logs; on destroy it releases the singleton's lock and detaches its
 * unhandled-exception handler.
 */
using System;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.Client.MonoAndroid;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.Logging;
using AndroidSyncService;

namespace Ixritec.Sync.Client.MonoAndroid
{
    [Service(Exported = true,
        Name = "ixritec.sync.client.monoandroid.SyncService",
        ForegroundServiceType = Android.Content.PM.ForegroundService.TypeDataSync
        )]
    [IntentFilter(new[] {
        ActionTypeName.DownloadBlobs,
        ActionTypeName.Synchronize,
        ActionTypeName.CancelSynchronization,
        ActionTypeName.ProcessDownloadPackage,
        ActionTypeName.SynchronizeBackground,
        ActionTypeName.SynchronizationRunning,
        ActionTypeName.BackgroundSynchronizationUploadRunning,
        ActionTypeName.SynchronizationExistsUploadPackage})]
    public class SyncService : Service
    {
        public const string LastSynchronizationDataErrorDetails = "LastSynchronizationDataErrorDetails";
        public const string LastSynchronizationDataErrorSessionId = "LastSynchronizationDataErrorSessionId";

        private static readonly object _syncKey = new object();
        private static AndroidLogger _logger;
        private const string ServiceName = "Synchronization";

        public static AndroidLogger Logger
        {
            get
            {
                // Every read takes the lock, so two threads cannot both see null and each create a
                // logger. The field is read after the lock is released, and nothing in the shown
                // code resets it.
                lock (SyncService._syncKey)
                {
                    if (SyncService._logger == null)
                    {
                        SyncService._logger = new AndroidServicesEnvironment(SyncService.ServiceName, LogLevel.Trace).GetLogger(ServiceName);
                    }
                }
                return SyncService._logger;
            }
        }

        // Returning null means clients cannot bind, so the service is used only through started
        // intents.
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            LocalizationPreferences.PreventLinkerFromStrippingCommonLocalizationReferences();

            var androidSync = AndroidSync.Instance;
            // Init runs on every start command, before the action is read. This way each operation
            // sees the singleton set up with this service as both its context and its second
            // argument.
            androidSync.Init(this, this);

            if (intent != null)
            {
                try
                {

                    // DownloadBlobs and Synchronize both call Synchronize and differ only in the
                    // flag, which is true for DownloadBlobs.
                    if (intent.Action == ActionTypeName.DownloadBlobs)
                    {
                        Logger.LogNotice($"OnStartCommand DownloadBlobs.");
                        androidSync.Synchronize(intent, true);
                    }
                    else if (intent.Action == ActionTypeName.Synchronize)
                    {
                        Logger.LogNotice($"OnStartCommand Synchronize.");
                        androidSync.Synchronize(intent, false);
                    }
                    else if (intent.Action == ActionTypeName.CancelSynchronization)
                    {
                        Logger.LogNotice($"OnStartCommand CancelSynchronization.");
                        androidSync.CancelSynchronization(intent, true);
                    }
                    else if (intent.Action == ActionTypeName.ProcessDownloadPackage)
                    {
                        Logger.LogNotice($"OnStartCommand ProcessDownloadPackage.");
                        androidSync.ProcessDownloadPackage(intent);
                    }
                    else if (intent.Action == ActionTypeName.SynchronizeBackground)
                    {
                        Logger.LogNotice($"OnStartCommand SynchronizeBackground.");
                        androidSync.SynchronizeBackground(intent);
                    }
                    else if (intent.Action == ActionTypeName.ProcessUploadPackages)
                    {
                        Logger.LogNotice($"OnStartCommand NetworkStatusChanged ProcessUploadPackages.");
                        androidSync.ProcessUploadPackages();
                    }
                    else if (intent.Action == ActionTypeName.BackgroundUploadBlob)
                    {
                        Logger.LogNotice($"OnStartCommand BackgroundUploadBlob.");
                        androidSync.BackgroundUploadBlob(intent);
                    }
                    else if (intent.Action == ActionTypeName.SynchronizationRunning)
                    {
                        // The three status actions only send back a broadcast of the current
                        // state, and unlike the other branches they log nothing.
                        androidSync.SendIsSynchronizationRunningBroadcast();
                    }
                    else if (intent.Action == ActionTypeName.SynchronizationExistsUploadPackage)
                    {
                        androidSync.SendExistsSynchronizationUploadPackageBroadcast();
                    }
                    else if (intent.Action == ActionTypeName.BackgroundSynchronizationUploadRunning)
                    {
                        androidSync.SendIsBackgroundSynchronizationUploadRunningBroadcast();
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any handler above becomes a broadcast built from the
                    // original intent instead of leaving OnStartCommand. The null-intent branch
                    // below has no such catch.
                    AndroidSync.Instance.SendUnknownErrorBroadcast(intent, ex);
                }
            }
            else
            {
                // Android restarts a sticky service with a null intent after killing it, so
                // pending upload packages are processed on that restart.
                Logger.LogNotice($"OnStartCommand ProcessUploadPackages.");
                androidSync.ProcessUploadPackages();
            }

            // Sticky is returned for every action, including unknown ones that match no branch and
            // do nothing.
            return StartCommandResult.Sticky;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // UnhandledExceptionRaiser is a static event, so the handler added here must be
            // removed in OnDestroy; otherwise each service instance would leave one subscribed.
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += HandleUnhandledException;
        }

        public override void OnDestroy()
        {
            Logger.LogNotice($"OnDestroy");
            // Releases AndroidSync's lock when the service is destroyed; the next start command
            // calls Init again.
            AndroidSync.Instance.DisposeLock();
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= HandleUnhandledException;
            base.OnDestroy();
        }

        private void HandleUnhandledException(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            // Only logs the event arguments and leaves the runtime's handling of the exception
            // unchanged.
            Logger.LogNotice($"UnhandledException: {e}");
        }
    }
}
