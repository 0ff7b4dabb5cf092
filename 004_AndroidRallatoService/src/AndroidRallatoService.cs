/*
 * An Android service that takes start intents and sends each one, by its action string, to the
 * shared AndroidRallato singleton, which does the scene, monitoring, merged-result and cleanup
 * work. Each start command first notes whether the singleton already existed and then creates it
 * if needed. For the scene, monitoring, monitoring-progress and merged-result actions, a singleton
 * that did not exist on entry is first run through InitializeAfterKilledBySystem. A null intent
 * runs that initialization with upload requests reopened. Logging goes through one lazily created
 * static logger, guarded by a lock and disposed in OnDestroy.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService
{
    /// <summary>
    /// Extra data names which are passed within start service intents
    /// </summary>
    public class ServiceExtraDataName
    {
        /// <summary>
        /// These values are the keys under which extras are put into and read from intents.
        /// Changing one changes the key, so the code that sends an intent and the code that reads
        /// it must use the same string.
        /// </summary>
        public const string ServerPath = "ServerPath";
        public const string SessionId = "SessionId";
        public const string BasicAuthLogin = "BasicAuthLogin";
        public const string BasicAuthPassword = "BasicAuthPassword";
        public const string CertificateAlias = "CertificateAlias";
        public const string DeviceId = "DeviceId";

        public const string SceneInfoParameter = "SceneInfo";
        public const string SessionInfoParameter = "SessionInfo";
        public const string MonitoringMetaDataParameter = "MonitoringMetaData";

        public const string SceneTypeUploaded = "SceneTypeUploaded";
        /// <summary>
        /// Signals that Monitoring processing is finished.
        /// </summary>
        public const string MonitoringProcessed = "MonitoringProcessed";
        public const string RallatoResponseType = "RallatoResponseType";
        public const string FiredEventMessage = "FiredEventMessage";
        public const string MonitoringAnsIdList = "MonitoringAnsIdList";
        public const string MonitoringDefinitionInternalId = "MonitoringDefinitionInternalId";
        public const string MonitoringAnswerInternId = "MonitoringAnswerInternId";
        public const string Result = "Result";
        /// <summary>
        /// Unlike its neighbours, this value starts with a lowercase letter. Extra keys are
        /// case-sensitive, so senders must match it exactly.
        /// </summary>
        public const string NotificationDescription = "notificationDescription";
        public const string SendMergedResultParameter = "MergedResult";
    }
    /// <summary>
    /// Constants used by RALLATO mobile
    /// </summary>
    public class RallatoConstants
    {
        /// <summary>
        /// RallatoServiceUrlPattern - URL pattern for RALLATO  server. Has two placeholders:
        /// {0} - server path;
        /// {1} - request part, usually equals to "/ping" or ""
        /// </summary>
        internal const string RallatoServiceUrlPattern = "{0}/WebConsole/Addons/DigitalImageRecognitionService/DigitalImageRecognitionService.svc{1}";
    }


    /// <summary>
    /// RALLATO Monitoring platform Service implementation.
    /// </summary>
    [Service(Name = "androidRallatoService.RallatoService", Exported = true, ForegroundServiceType = Android.Content.PM.ForegroundService.TypeDataSync)]
    [IntentFilter(new string[] {
        "ixritec.rallato.client.initialize",
        "ixritec.rallato.client.submitScene",
        "ixritec.rallato.client.submitMonitoring",
        "ixritec.rallato.client.clean",
        "ixritec.rallato.client.sendMergedResult",
    })]
    public class RallatoService : Service
    {
        // Shared by the Logger getter and OnDestroy, so that creating and disposing the static
        // logger never overlap.
        private static readonly object _syncKey = new object();

        // Used both as the environment name and as the logger name when the logger is built.
        private const string ServiceName = "DIR";
        private static AndroidLogger _logger = null;

        public RallatoService()
        {
        }

        public static AndroidLogger Logger
        {
            get
            {
                // Holding the lock during the null check means that concurrent first calls create
                // exactly one logger.
                lock (_syncKey)
                {
                    if (_logger == null)
                    {
                        _logger = new AndroidServicesEnvironment(ServiceName, LogLevel.Debug).GetLogger(ServiceName);
                    }
                }
                return _logger;
            }
        }
        
        public override IBinder OnBind(Intent intent)
        {
            Logger.LogNotice("Bind start");
            if (intent == null)
            {
                Logger.LogNotice("Intent is null");
            }
            else
            {
                Logger.LogNotice("Intent action" + intent.Action);
            }
            // Returning null gives binding clients no interface, so work reaches this service only
            // through start intents.
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Logger.LogNotice("Service created");
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            Logger.LogNotice("Low memory");
        }

        public override void OnRebind(Intent intent)
        {
            base.OnRebind(intent);
            Logger.LogNotice("Rebind start");
            if (intent == null)
            {
                Logger.LogNotice("Intent is null");
            }
            else
            {
                Logger.LogNotice("Intent action: " + intent.Action);
            }
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            Logger.LogNotice("Configuration changed");
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);
            Logger.LogNotice("Task removed");
            if (rootIntent == null)
            {
                Logger.LogNotice("Intent is null");
            }
            else
            {
                Logger.LogNotice("Intent action: " + rootIntent.Action);
            }
        }

        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            base.OnTrimMemory(level);
            Logger.LogNotice("Trim memory start Level : " + level.ToString());
        }

        public override bool OnUnbind(Intent intent)
        {
            Logger.LogNotice("Unbind start");
            if (intent == null)
            {
                Logger.LogNotice("Intent is null");
            }
            else
            {
                Logger.LogNotice("Intent action: " + intent.Action);
            }
            // Only this unbind hook defers its return value to the base class.
            return base.OnUnbind(intent);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // This runs before the try block, so anything it throws leaves OnStartCommand instead
            // of being logged by the catch below.
            LocalizationPreferences.PreventLinkerFromStrippingCommonLocalizationReferences();
            
            try
            {
                Logger.LogNotice("Start command start");

                // Read before CreateIfNeeded, so it reflects the state on entry. On the first
                // submitScene after the process starts it is false, which leads to
                // InitializeAfterKilledBySystem and then SubmitScene. A second submitScene sees
                // true and only submits.
                var isSceneWasCreated = AndroidRallato.Instance.WasCreated;
                AndroidRallato.Instance.CreateIfNeeded(this, this);

                if (intent != null)
                {
                    // Actions are compared as exact strings. An action that matches no branch does
                    // nothing beyond the start and finish log lines.
                    if (intent.Action == "ixritec.rallato.client.submitScene")
                    {
                        if (!isSceneWasCreated) {
                            // This path waits for the task connection and does not reopen upload
                            // requests, which is the opposite of the null-intent path below.
                            AndroidRallato.Instance.InitializeAfterKilledBySystem(waitForTaskConect: true, openUploadUploadRequests: false);
                        }
                        AndroidRallato.Instance.SubmitScene(intent);
                    }
                    else if (intent.Action == "ixritec.rallato.client.submitMonitoring")
                    {
                        if (!isSceneWasCreated) {
                            AndroidRallato.Instance.InitializeAfterKilledBySystem(waitForTaskConect: true, openUploadUploadRequests: false);
                        }
                        AndroidRallato.Instance.SubmitMonitoring(intent);
                    }
                    else if (intent.Action == "ixritec.rallato.client.initialize")
                    {
                        // Initialize is not preceded by the restart initialization, unlike the
                        // submit and merged-result branches.
                        AndroidRallato.Instance.Initialize(intent);
                    }
                    else if (intent.Action == "ixritec.rallato.client.monitoringProgress")
                    {
                        if (!isSceneWasCreated) {
                            AndroidRallato.Instance.InitializeAfterKilledBySystem(waitForTaskConect: true, openUploadUploadRequests: false);
                        }
                        AndroidRallato.Instance.MonitoringProcess(intent);
                    }
                    else if (intent.Action == "ixritec.rallato.client.sendMergedResult")
                    {
                        if (!isSceneWasCreated) {
                            AndroidRallato.Instance.InitializeAfterKilledBySystem(waitForTaskConect: true, openUploadUploadRequests: false);
                        }
                        AndroidRallato.Instance.SendMergedResult(intent);
                    }
                    else if (intent.Action == "ixritec.rallato.client.clean")
                    {
                        // Clean, like the completed-monitoring branch, runs without the restart
                        // initialization, even when the singleton was only just created.
                        AndroidRallato.Instance.Clean(intent);
                    }
                    else if (intent.Action == "ixritec.rallato.client.monitoringProcessedCompleted")
                    {
                        AndroidRallato.Instance.MonitoringProcessedCompleted(intent);
                    }
                }
                else
                {
                    // Android delivers a null intent when it restarts a sticky service that has no
                    // pending start. Here the code does not wait for the task connection but does
                    // reopen upload requests.
                    AndroidRallato.Instance.InitializeAfterKilledBySystem(waitForTaskConect: false, openUploadUploadRequests: true);
                }
            }
            catch (System.Exception ex)
            {

                // The exception is logged and swallowed, so the method still logs its finish and
                // returns Sticky.
                Logger.LogError("Start command failed: " + ex);
            }

            Logger.LogNotice("Start command finish");
            // Sticky asks Android to recreate the service after its process is killed. The restart
            // comes in with a null intent, which reaches the branch above.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {            
            // Uses the same lock as the Logger getter. The null-conditional calls cover a logger
            // that was never created. Clearing the field lets a later Logger access build a fresh
            // logger rather than reuse the disposed one.
            lock (_syncKey)
            {
                _logger?.LogNotice("Service was destroyed");
                _logger?.Dispose();
                _logger = null;
            }
            // The base destroy runs only after the logger has been disposed, so nothing after this
            // point logs through the old instance.
            base.OnDestroy();
        }        
    }

}
