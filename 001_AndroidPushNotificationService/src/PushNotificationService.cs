/*
 * Hosts an Android started service that keeps a push notification connection running.
 * OnStartCommand reads the intent action and forwards connect, disconnect, intermediate-result and
 * keep-alive requests to the AndroidPushNotification singleton. A null intent, which Android
 * delivers when it restarts a sticky service, triggers a reconnect instead. The other lifecycle
 * callbacks only log, through a lazily created static logger that OnDestroy disposes and clears.
 * The two small classes at the end hold shared key strings and URL format patterns.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.Logging;

namespace AndroidPushNotificationService
{
    /// <summary>
    /// Exported, so intents from outside the app can start it, with data sync declared as its
    /// foreground type. An intent with one of the filtered actions reaches the matching branch in
    /// OnStartCommand.
    /// </summary>
    [Service(Exported = true, Name = "androidPushNotificationService.PushNotificationService",
        ForegroundServiceType = ForegroundService.TypeDataSync)]

    [IntentFilter(new[] {"ixritec.pushNotification.connect", "ixritec.pushNotification.disconnect", "ixritec.pushNotification.getIntermediateResults"})]

    public class PushNotificationService : Service
    {
        private const string ServiceName = "PushNotification";
        // Guards both creation and disposal of the shared logger, so the Logger getter and
        // OnDestroy never work on _logger at the same time.
        private static readonly object _syncKey = new object();

        public PushNotificationService() 
        {
        }

        // Static, so one logger serves every callback and outlives a single service instance until
        // OnDestroy clears it.
        private static AndroidLogger? _logger;

        public static AndroidLogger Logger
        {
            get
            {
                lock (_syncKey)
                {
                    // Built on first use at Notice level, and built again on the next access after
                    // OnDestroy has set it to null.
                    if (_logger == null)
                    {
                        var environment =
                            new AndroidServicesEnvironment(ServiceName, LogLevel.Notice);
                        _logger = environment.GetLogger(ServiceName);
                    }
                }

                return _logger;
            }
        }

        public override IBinder? OnBind(Intent? intent)
        {
            Logger.LogNotice("Bind start");
            Logger.LogNotice(intent != null ? "Intent action" + intent.Action : "Intent is null");

            // Returning null gives a binding caller no interface, so the service can only be
            // driven through start intents.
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

        public override void OnRebind(Intent? intent)
        {
            base.OnRebind(intent);
            Logger.LogNotice("Rebind start");
            Logger.LogNotice(intent == null ? "Intent is null" : "Intent action: " + intent.Action);
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            Logger.LogNotice("Configuration changed");
        }

        public override void OnTaskRemoved(Intent? rootIntent)
        {
            base.OnTaskRemoved(rootIntent);
            Logger.LogNotice("Task removed");
            Logger.LogNotice(rootIntent == null ? "Intent is null" : "Intent action: " + rootIntent.Action);
        }

        public override void OnTrimMemory(TrimMemory level)
        {
            base.OnTrimMemory(level);
            Logger.LogNotice("Trim memory start");
        }

        public override bool OnUnbind(Intent? intent)
        {
            Logger.LogNotice("Unbind start");
            Logger.LogNotice(intent != null ? "Intent action: " + intent.Action : "Intent is null");

            return base.OnUnbind(intent);
        }
        
        public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags,
            int startId)
        {
            LocalizationPreferences.PreventLinkerFromStrippingCommonLocalizationReferences();
            
            try
            {
                Logger.LogNotice("Start command start");
                
                // Init runs on every start command, including restarts with a null intent, before
                // any action is dispatched.
                AndroidPushNotification.Instance.Init(this, this);

                // An action other than the four compared below does nothing beyond Init and the
                // log lines.
                if (intent != null)
                {
                    if (intent.Action == "ixritec.pushNotification.connect")
                    {
                        AndroidPushNotification.Instance.Connect(intent);
                    }
                    else if (intent.Action == "ixritec.pushNotification.disconnect")
                    {
                        AndroidPushNotification.Instance.Disconnect(intent);
                    }
                    else if (intent.Action == "ixritec.pushNotification.getIntermediateResults")
                    {
                        AndroidPushNotification.Instance.GetIntermediateResults(intent);
                    }
                    else if (intent.Action == "ixritec.pushNotification.keepAlive")
                    {
                        AndroidPushNotification.Instance.KeepAlive();
                    }
                }
                else
                {
                    // Android passes a null intent when it recreates a sticky service after
                    // killing its process, so this branch reconnects without any caller data.
                    AndroidPushNotification.Instance.ConnectAfterKilledBySystem();
                }
            }
            catch (Exception e)
            {
                // Any failure from Init or the dispatched call is logged and swallowed, so the
                // method still reaches the finish log and returns Sticky.
                Logger.LogError("Start command failed: " + e);
            }

            Logger.LogNotice("Start command finish");
            // Sticky asks Android to recreate the service after its process is killed, which calls
            // OnStartCommand again with a null intent.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            // Uses the same lock as the Logger getter; once the logger is cleared, a later log
            // call creates a fresh one.
            lock (_syncKey)
            {
                _logger?.LogNotice("Service was destroyed");
                _logger?.Dispose();
                _logger = null;
            }
            
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Constant key strings share one spelling wherever they are used; NotificationDescription and
    /// IsAnotherUserSynchronized start in lower case, unlike the rest, and matching is by exact
    /// string.
    /// </summary>
    public class ServiceExtraDataName
    {
        public const string ServerPath = "ServerPath";
        public const string SessionId = "SessionId";
        public const string BasicAuthLogin = "BasicAuthLogin";
        public const string BasicAuthPassword = "BasicAuthPassword";
        public const string CertificateAlias = "CertificateAlias";
        public const string DeviceId = "DeviceId";
        public const string DeviceSerialNumber = "DeviceSerialNumber";
        public const string NotificationDescription = "notificationDescription";
        public const string FiredEventMessage = "FiredEventMessage";
        public const string IsAnotherUserSynchronized = "isAnotherUserSynchronized";
    }

    public class PushNotificationConstants
    {
        /// <summary>
        /// Patterns for string.Format, where {0} is the server base path without a trailing slash
        /// because the pattern adds one. For example, base "srv" and operation "Op" give
        /// "srv/WebConsole/Addons/PushNotificationService/PushNotificationService.svc/Op".
        /// </summary>
        internal const string PushNotificationServiceHubUrlPattern = "{0}/WebConsole/Addons/PushNotificationService";
        internal const string PushNotificationServiceUrlPattern = "{0}/WebConsole/Addons/PushNotificationService/PushNotificationService.svc/{1}";
        /// <summary>
        /// No slash comes before {1} here, so the argument has to bring its own separator, or be
        /// empty for the URL to end at the .svc path.
        /// </summary>
        internal const string RallatoServiceUrlPattern = "{0}/WebConsole/Addons/DigitalImageRecognitionService/DigitalImageRecognitionService.svc{1}";
    }
}
