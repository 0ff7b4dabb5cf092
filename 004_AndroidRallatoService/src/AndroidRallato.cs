/*
 * Runs the core of the Rallato upload service as one shared instance, and Android intents reach it
 * through its public methods. Initialize stores the connection settings and queues the intent.
 * Then a background connect task takes the newest queued intent, puts the service in the
 * foreground, builds the ConnectionWrapper, the UploadManager and the static upload request cache,
 * and can start an upload. After the process is restarted, InitializeAfterKilledBySystem rebuilds
 * an intent from the stored values and takes the same path. Submit calls add to
 * UploadManager.Requests and start an upload task when none is running, and network changes retry
 * the upload. CreateIfNeeded must run first, because it creates the intent list and the broadcast
 * sender that the other methods use.
 */
using Android.Content;
using AndroidRallatoService.Communication;
using AndroidRallatoService.Monitorings;
using REMUI.Android.Lib;
using REMUI.Android.Lib.Infrastructure;
using REMUI.Modules.Monitorings.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalleZo.AndroidServices.Core;
using DalleZo.AndroidServices.Core.Communication;
using Android.OS;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace AndroidRallatoService
{
    public class AndroidRallato
    {
        /// <summary>
        /// Name of the shared preferences file that holds the plain settings of the last Initialize
        /// intent, so they can be restored after a restart.
        /// </summary>
        private const string LastInitializeIntent = "LastInitializeIntent";

        /// <summary>
        /// Backing field for Instance. It is created on first read and reused afterwards.
        /// </summary>
        private static AndroidRallato _instance;

        private ExplicitBroadcastSender _explicitBroadcastSender;

        /// <summary>
        /// Session id that the current upload request cache was built for.
        /// CreateUploadMonitoringRequestIfNeeded compares it to the incoming intent to decide
        /// whether the cache must be rebuilt.
        /// </summary>
        private UserSessionId _userSessionId;

        /// <summary>
        /// Device id that the current upload request cache was built for. Together with
        /// _userSessionId it decides when the cache is rebuilt.
        /// </summary>
        private int _deviceId;

        /// <summary>
        /// Guards the queue of initialize intents and the check-then-start of the connect task, so
        /// that parallel Initialize calls start at most one connect task.
        /// </summary>
        private static readonly object _initLock = new object();

        /// <summary>
        /// Stores the basic auth password and the session id under the two keys below, instead of
        /// in the preferences file.
        /// </summary>
        private readonly SecurityKeysHandler _securityKeysHandler;

        private readonly string _lastInitializeSessionIdKey = "LastInitializeIntentSessionId";

        private readonly string _lastInitializeBasicAuthPasswordKey = "LastInitializeIntentBasicAuthPassword";

        private AndroidRallato()
        {
            _securityKeysHandler = new SecurityKeysHandler();
        }

        public static AndroidRallato Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AndroidRallato();
                }

                return _instance;
            }
        }

        private AndroidNetworkConnectivity _androidNetworkConnectivity;

        private ConnectionWrapper _connectionWrapper;

        /// <summary>
        /// Initialize intents that are waiting for the connect task. A null value means
        /// CreateIfNeeded has not run yet, and WasCreated reports exactly that.
        /// </summary>
        private List<Intent> _initializeintents;

        private UploadManager _uploadManager;

        /// <summary>
        /// Latest upload task started by UploadUploadRequests. It is checked so that two uploads
        /// never run at the same time.
        /// </summary>
        private Task _actualTaskRequests;

        /// <summary>
        /// Latest connect task started by Initialize or InitializeAfterKilledBySystem.
        /// </summary>
        private Task _actualTaskConnect;

        /// <summary>
        /// Task.Run with an async lambda returns a proxy task, and that proxy reports
        /// WaitingForActivation until the lambda ends, so this status counts as running. A
        /// completed, faulted or canceled task counts as not running, and a new connect may then
        /// start.
        /// </summary>
        private bool TaskConectRunning
        {
            get
            {
                return _actualTaskConnect != null && (_actualTaskConnect.Status.Equals(TaskStatus.Running) || _actualTaskConnect.Status.Equals(TaskStatus.WaitingForActivation) || _actualTaskConnect.Status.Equals(TaskStatus.WaitingToRun));
            }
        }

        private bool TaskRequestsRunning
        {
            get
            {
                return _actualTaskRequests != null && (_actualTaskRequests.Status.Equals(TaskStatus.Running) || _actualTaskRequests.Status.Equals(TaskStatus.WaitingForActivation) || _actualTaskRequests.Status.Equals(TaskStatus.WaitingToRun));
            }
        }

        public bool WasCreated => _initializeintents != null;

        private Context _context;

        private Android.App.Service _service;

        /// <summary>
        /// Context, intent list and broadcast sender are set only on the first call, and the
        /// application context is kept instead of the passed one. A non-null service replaces the
        /// stored one on every call, while null keeps the previous service.
        /// </summary>
        public void CreateIfNeeded(Context context, Android.App.Service service)
        {
            if (_initializeintents == null)
            {
                _context = context.ApplicationContext;
                _initializeintents = new List<Intent>();
                _explicitBroadcastSender = new ExplicitBroadcastSender(_context);
            }

            if (service != null)
            {
                _service = service;
            }
        }        

        /// <summary>
        /// Restores the last stored settings only when a non-blank session id was saved, queues
        /// them like a normal Initialize intent and starts a connect task if none is running. The
        /// wait happens outside the lock so that the connect task can still take _initLock. If that
        /// task failed, Wait rethrows its exception wrapped in an AggregateException.
        /// </summary>
        public void InitializeAfterKilledBySystem(bool waitForTaskConect, bool openUploadUploadRequests)
        {
            RallatoService.Logger.LogNotice("Initialize after killed by system start");
            lock (_initLock)
            {
                Android.Content.ISharedPreferences contextPreference = Android.App.Application.Context.GetSharedPreferences(LastInitializeIntent, Android.Content.FileCreationMode.Private);
                RallatoService.Logger.LogNotice("Shared preferences was found");
                if (ServiceWasInitialized())
                {
                    RallatoService.Logger.LogNotice("Server was initialized");
                    CreateBroadcastReceiverIfNeeded();                    
                    // Blocks on the async rebuild because this method is synchronous and runs
                    // under the lock.
                    Android.Content.Intent intent = CreateIntentForInitializationAsync(contextPreference).Result;
                    _initializeintents.Add(intent);
                    RallatoService.Logger.LogNotice("Count of initialize intents: " + _initializeintents.Count);
                    if (!TaskConectRunning)
                    {                        
                        _actualTaskConnect = Task.Run(async () =>
                        {
                            await ConnectAsync(openUploadUploadRequests);
                        });
                    }
                }
                else
                {
                    RallatoService.Logger.LogNotice("Server was not initialized");
                }
            }

            if (waitForTaskConect && TaskConectRunning)
            {
                _actualTaskConnect.Wait();
            }

            RallatoService.Logger.LogNotice("Initialize after killed by system finish");
        }

        /// <summary>
        /// The settings are written before the intent is queued, so a later
        /// InitializeAfterKilledBySystem can rebuild this intent. If a connect task is already
        /// running, the intent stays queued, and the next connect run picks it up.
        /// </summary>
        public void Initialize(Android.Content.Intent intent)
        {
            RallatoService.Logger.LogNotice("Initialize Start");
            lock (_initLock)
            {
                CreateBroadcastReceiverIfNeeded();
                RallatoService.Logger.LogNotice("Save intent information to application settings before");                                
                SaveIntentInformationToSettingsAsync(intent).Wait();
                RallatoService.Logger.LogNotice("Save intent information to application settings after");
                _initializeintents.Add(intent);
                RallatoService.Logger.LogNotice("Count of initialize intents: " + _initializeintents.Count);
                if (!TaskConectRunning)
                {                    
                    _actualTaskConnect = Task.Run(async () =>
                    {
                        await ConnectAsync(true);
                    });                    
                }
            }
        }

        public void MonitoringProcess(Android.Content.Intent intent)
        {
            RallatoService.Logger.LogNotice("MonitoringProcess Start");
            // Without a request cache there is no metadata to report, so nothing is broadcast.
            if (UploadManager.Requests != null)
            {
                string ansIdList = TryGetStringExtra(intent, "MonitoringAnsIdList");
                Dictionary<int, UploadMetaData> monitorings = UploadManager.Requests.GetUploadMetaData(ansIdList);
                MonitoringMetaDataResponseXml monitoringMetaWrapper = new MonitoringMetaDataResponseXml();
                // Sends one monitoringProgress broadcast per answer id returned for the list.
                foreach (KeyValuePair<int, UploadMetaData> tmp in monitorings)
                {
                    string xml = monitoringMetaWrapper.GetXmlAsString(tmp.Key, tmp.Value, null);
                    SendCustomBroadcast(xml, "ixritec.rallato.client.monitoringProgress");
                }
            }
        }

        public void SubmitMonitoring(Android.Content.Intent intent)
        {
            RallatoService.Logger.LogNotice("Submit monitoring start");
            string monitoringMetaWrapperValue = TryGetStringExtra(intent, "MonitoringMetaData");
            // The MonitoringMetaData extra is preferred. Only when it is missing is the
            // SessionInfo extra used through AddSubmitMonitoring. Both paths need
            // UploadManager.Requests to exist already.
            if (monitoringMetaWrapperValue != null)
            {
                RallatoService.Logger.LogNotice("New Submit monitoring");
                UploadManager.Requests.AddMetaData(monitoringMetaWrapperValue);
            }
            else
            {
                // Old approach
                RallatoService.Logger.LogNotice("Old Submit monitoring");
                monitoringMetaWrapperValue = TryGetStringExtra(intent, "SessionInfo");
                UploadManager.Requests.AddSubmitMonitoring(monitoringMetaWrapperValue);
            }
            UploadUploadRequests();
            RallatoService.Logger.LogNotice("Submit monitoring finish");
        }

        public void SubmitScene(Android.Content.Intent intent)
        {
            RallatoService.Logger.LogNotice("Submit scene start");
            string sceneInfo = TryGetStringExtra(intent, "SceneInfo");
            RallatoService.Logger.LogNotice("Submit scene XML : " + sceneInfo);
            UploadManager.Requests.AddUploadScene(sceneInfo);
            UploadUploadRequests();
            RallatoService.Logger.LogNotice("Submit scene finish");
        }

        public void Clean(Android.Content.Intent intent)
        {
            RallatoService.Logger.LogNotice("Clean start");
            string monitoringAnswerIdList = TryGetStringExtra(intent, "MonitoringAnsIdList");
            // Clean can arrive before any connect, so the cache is built from this intent's
            // SessionId and DeviceId when it is missing.
            if (UploadManager.Requests == null)
            {
                CreateUploadMonitoringRequestIfNeeded(intent);
            }

            UploadManager.Requests.RemoveRequestsIfNeeded(monitoringAnswerIdList);

            // A service that was started only for this clean, with no stored session, stops itself
            // again.
            StopServiceIfItWasNotInitializedBefore();
            RallatoService.Logger.LogNotice("Clean finish");
        }

        /// <summary>
        /// Subscribes to network changes only once, however often initialization runs.
        /// </summary>
        private void CreateBroadcastReceiverIfNeeded()
        {
            if (_androidNetworkConnectivity == null)
            {
                _androidNetworkConnectivity = new AndroidNetworkConnectivity();
                _androidNetworkConnectivity.NetworkStatusChanged += OnNetworkStatusChanged;
            }
        }

        /// <summary>
        /// The password and the session id go to SecurityKeysHandler, and the other extras go to
        /// the preferences file. A missing password or session id is stored as an empty string, so
        /// ServiceWasInitialized then reports false and restarts restore nothing. The preference
        /// edits are written together by the final synchronous Commit.
        /// </summary>
        private async Task SaveIntentInformationToSettingsAsync(Android.Content.Intent intent)
        {
            var contextPreference = Android.App.Application.Context.GetSharedPreferences(LastInitializeIntent, Android.Content.FileCreationMode.Private);
            var contextEdit = contextPreference.Edit();

            var value = TryGetStringExtra(intent, "ServerPath");
            contextEdit.PutString("ServerPath", value);

            value = TryGetStringExtra(intent, "BasicAuthLogin");
            contextEdit.PutString("BasicAuthLogin", value);

            await _securityKeysHandler.SetValueAsync(_lastInitializeBasicAuthPasswordKey, TryGetStringExtra(intent, "BasicAuthPassword") ?? string.Empty);
            // Removes any BasicAuthPassword entry from the preferences file, so that the password
            // is read from SecurityKeysHandler.
            contextEdit.Remove("BasicAuthPassword");

            value = TryGetStringExtra(intent, "CertificateAlias");
            contextEdit.PutString("CertificateAlias", value);

            await _securityKeysHandler.SetValueAsync(_lastInitializeSessionIdKey, TryGetStringExtra(intent, "SessionId") ?? string.Empty);

            value = TryGetStringExtra(intent, "DeviceId");
            contextEdit.PutString("DeviceId", value);
            contextEdit.Commit();
        }

        /// <summary>
        /// Mirrors SaveIntentInformationToSettingsAsync, key by key. Values that are missing from
        /// the preferences come back as empty strings rather than null.
        /// </summary>
        private async Task<Intent> CreateIntentForInitializationAsync(Android.Content.ISharedPreferences contextPreference)
        {
            var lastIntent = new Android.Content.Intent();

            var value = contextPreference.GetString("ServerPath", string.Empty);
            lastIntent.PutExtra("ServerPath", value);

            value = contextPreference.GetString("BasicAuthLogin", string.Empty);
            lastIntent.PutExtra("BasicAuthLogin", value);

            value = await _securityKeysHandler.GetValueAsync(_lastInitializeBasicAuthPasswordKey);
            // When the stored password is empty, a BasicAuthPassword entry that is still in the
            // preferences file is used instead.
            if (string.IsNullOrEmpty(value))
            {
                value = contextPreference.GetString("BasicAuthPassword", string.Empty);
            }
            lastIntent.PutExtra("BasicAuthPassword", value);

            value = contextPreference.GetString("CertificateAlias", string.Empty);
            lastIntent.PutExtra("CertificateAlias", value);

            lastIntent.PutExtra("SessionId", (await _securityKeysHandler.GetValueAsync(_lastInitializeSessionIdKey)) ?? string.Empty);            

            value = contextPreference.GetString("DeviceId", string.Empty);
            lastIntent.PutExtra("DeviceId", value);

            return lastIntent;
        }

        private void StopServiceIfItWasNotInitializedBefore()
        {
            if (_service != null && !ServiceWasInitialized())
            {                
                _service.StopSelf();
            }
        }

        /// <summary>
        /// Initialization counts as done when the stored session id is not null, empty or
        /// whitespace. The secure read is blocked on synchronously.
        /// </summary>
        private bool ServiceWasInitialized()
        {
            var lastInitializeSessionId = _securityKeysHandler.GetValueAsync(_lastInitializeSessionIdKey).Result;
            return !string.IsNullOrWhiteSpace(lastInitializeSessionId);
        }

        /// <summary>
        /// Lets a running upload finish before ConnectAsync replaces the connection and the
        /// UploadManager it uses.
        /// </summary>
        private async Task WaitForActualRunningRequestsTaskAsync()
        {
            if (TaskRequestsRunning)
            {
                RallatoService.Logger.LogNotice("Actual task is running");
                await _actualTaskRequests;
                RallatoService.Logger.LogNotice("Actual task finished");
            }
        }                

        /// <summary>
        /// SendCustomBroadcast is passed as the callback that the UploadManager uses to send
        /// broadcasts.
        /// </summary>
        private void InitializeUploadManager()
        {
            _uploadManager = new UploadManager(_connectionWrapper, new Action<string, string>(SendCustomBroadcast), RallatoService.Logger);
        }

        public void SendMergedResult(Android.Content.Intent intent)
        {
            RallatoService.Logger.LogNotice("SendMergedResult start");
            string sceneInfo = TryGetStringExtra(intent, "MergedResult");
            RallatoService.Logger.LogNotice("New Submit monitoring " + sceneInfo);
            UploadManager.Requests.AddSendMergedResult(sceneInfo);
            UploadUploadRequests();
            RallatoService.Logger.LogNotice("SendMergedResult finish");
        }

        /// <summary>
        /// Missing extras default to 0 and false. Result true sets the status to Completed, and
        /// anything else sets it to InProgress.
        /// </summary>
        public async void MonitoringProcessedCompleted(Android.Content.Intent intent)
        {
            var monitoringDefInternalId = intent.GetIntExtra("MonitoringDefinitionInternalId", 0);
            var monitoringAnswerIntId = intent.GetIntExtra("MonitoringAnswerInternId", 0);
            var resultStatus = intent.GetBooleanExtra("Result", false);
            RallatoService.Logger.LogNotice($"MonitoringProcessedCompleted values : {monitoringAnswerIntId}, {resultStatus}");
            await RemuiExternalCommunication.SetDirStatusAsync(monitoringDefInternalId,
                monitoringAnswerIntId, (resultStatus ? MonitoringDirStatus.Completed : MonitoringDirStatus.InProgress));
        }

        /// <summary>
        /// Only the newest queued intent is used and the earlier ones are dropped. The steps must
        /// keep this order: the foreground start, then the connection, then the UploadManager that
        /// uses it, then the cache that upload reads. Any exception is logged and rethrown, which
        /// faults the connect task so that a later call can start a new one.
        /// </summary>
        private async Task ConnectAsync(bool openUploadUploadRequests)
        {
            try
            {
                RallatoService.Logger.LogNotice("Connect start");
                RallatoService.Logger.LogNotice("Count of initialized intents: " + _initializeintents.Count);
                if (_initializeintents.Count > 0)
                {
                    Android.Content.Intent intent;
                    // Taking the intent and clearing the queue under the same lock that Initialize
                    // uses means an intent added meanwhile is not lost between the two steps.
                    lock (_initLock)
                    {
                        intent = _initializeintents.Last();
                        _initializeintents.Clear();
                    }

                    await WaitForActualRunningRequestsTaskAsync();

                    var notificationDescription = TryGetStringExtra(intent, "notificationDescription");
                    StartServiceInForeground(notificationDescription);

                    InitializeRallatoConnection(intent);

                    InitializeUploadManager();

                    CreateUploadMonitoringRequestIfNeeded(intent);

                    if (openUploadUploadRequests)
                    {
                        UploadUploadRequests();
                    }
                }

                RallatoService.Logger.LogNotice("Connect finish");
            }
            catch(Exception ex)
            {
                RallatoService.Logger.LogNotice("Connect failed. Details: {0}", ex.ToString());
                throw;
            }
        }

        private void InitializeRallatoConnection(Intent intent)
        {
            RallatoService.Logger.LogNotice("Initialize of rallato connection start");
            string serverPath = TryGetStringExtra(intent, "ServerPath");
            RallatoService.Logger.LogNotice("Server url: " + serverPath);
            string basicAuthLogin = TryGetStringExtra(intent, "BasicAuthLogin");
            string basicAuthPassword = TryGetStringExtra(intent, "BasicAuthPassword");
            // Credentials are omitted only when both login and password are null or empty. For
            // example, login "a" with an empty password still sends a credential with an empty
            // password.
            ServerCredential credential = (String.IsNullOrEmpty(basicAuthLogin) && String.IsNullOrEmpty(basicAuthPassword))
                                          ? null
                                          : new ServerCredential { UserName = basicAuthLogin, Password = basicAuthPassword };
            string certificateAlias = TryGetStringExtra(intent, "CertificateAlias");
            ConnectionInitSettings connectionSettings = new ConnectionInitSettings(_context, serverPath, certificateAlias, credential);

            // new Guid throws a FormatException when SessionId is missing or not a GUID, which
            // fails the whole connect.
            _connectionWrapper = new ConnectionWrapper(
                DalleZo.AndroidServices.Core.UserSessionId.Create(new Guid(TryGetStringExtra(intent, "SessionId"))),
                connectionSettings,
                RallatoService.Logger);

            RallatoService.Logger.LogNotice("Initialize of rallato connection finish");
        }

        /// <summary>
        /// Rebuilds the static request cache when the session id string, the device id or the cache
        /// itself changed. On the first call _userSessionId is null, so the comparison differs and
        /// the cache is built. int.Parse throws when DeviceId is missing or not numeric.
        /// </summary>
        private void CreateUploadMonitoringRequestIfNeeded(Intent intent)
        {
            var sessionId = TryGetStringExtra(intent, "SessionId");

            RallatoService.Logger.LogNotice("Create cache of upload requests if needed start");
            if (_userSessionId?.GetValue().ToString() != sessionId ||
                _deviceId != int.Parse(TryGetStringExtra(intent, "DeviceId")) ||
                UploadManager.Requests == null)
            {
                // The cache needs no connection, so it is built before any connect too (clean).
                UploadManager.InitializeUploadRequests(
                    UserSessionId.Create(new Guid(sessionId)),
                    int.Parse(TryGetStringExtra(intent, "DeviceId")),
                    RallatoService.Logger);
            }

            // Records what the cache now belongs to, so that a repeat call with the same intent
            // values skips the rebuild.
            _userSessionId = UserSessionId.Create(new Guid(sessionId));
            _deviceId = int.Parse(TryGetStringExtra(intent, "DeviceId"));
            RallatoService.Logger.LogNotice("Create cache of upload requests if needed finish");
        }

        private void OnNetworkStatusChanged(object sender, EventArgs e)
        {
            RallatoService.Logger.LogNotice("Network status changed");
            RallatoService.Logger.LogNotice("Connection task is running:  " + TaskConectRunning);
            RallatoService.Logger.LogNotice("State of broadcast receiver: " + _androidNetworkConnectivity.State);
                        
            if (CanReconnectService())
            {
                RallatoService.Logger.LogNotice("Upload scenes and monitoring start");
                UploadUploadRequests();
                RallatoService.Logger.LogNotice("Upload scenes and monitoring finish");
            }
        }

        /// <summary>
        /// While connecting, no upload is started here, because the connect task replaces the
        /// upload manager and may start the upload itself.
        /// </summary>
        private bool CanReconnectService()
        {
            return !TaskConectRunning && !_androidNetworkConnectivity.State.Equals(NetworkState.Unavailable);
        }

        /// <summary>
        /// Starts at most one background upload. Calls made while an upload is running or while the
        /// queue is empty do nothing.
        /// </summary>
        private void UploadUploadRequests()
        {
            if (CanUploadRequests())
            {
                RallatoService.Logger.LogNotice("Upload scenes and monitoring is running");
                _actualTaskRequests = Task.Run(() =>
                {
                    return _uploadManager.UploadRequests();                    
                });
            }
        }

        private bool CanUploadRequests()
        {
            // The cache must exist, must hold at least one request, and no earlier upload task may
            // still be running.
            return UploadManager.Requests != null && UploadManager.Requests.GetRequests().Count > 0 && !TaskRequestsRunning;
        }

        /// <summary>
        /// Without a service there is nothing to promote, so the call returns. A failed
        /// StartForeground is only logged, and the connect continues.
        /// </summary>
        private void StartServiceInForeground(string notificationDescription)
        {
            if (_service != null)
            {
                AndroidServicesNotificationsManager _notification = AndroidServicesNotificationsManager.Instance;
                Android.App.NotificationManager nm = (Android.App.NotificationManager)_context.GetSystemService(Context.NotificationService);
                Android.App.Notification notification = _notification.GetUpdatedNotification(_context, nm, AndroidServiceType.Monitoring, true, notificationDescription, RallatoService.Logger);
                try
                {
                    // On Android 13 (Tiramisu) and later, the foreground service type is given as
                    // data sync.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                    {
                        _service.StartForeground(_notification.NotificationId, notification, Android.Content.PM.ForegroundService.TypeDataSync);
                    }
                    else
                    {
                        _service.StartForeground(_notification.NotificationId, notification);
                    }
                }
                catch (Exception e)
                {
                    RallatoService.Logger.LogNotice("Start Rallato service in foreground failed: {0}", e.ToString());
                }
            }
        }

        /// <summary>
        /// The parameter value becomes the action of the broadcast intent, and the content travels
        /// in the FiredEventMessage extra.
        /// </summary>
        private void SendCustomBroadcast(string content, string intentFilter)
        {
            Android.Content.Intent requestUploadIntent = new Android.Content.Intent(intentFilter);
            requestUploadIntent.PutExtra("FiredEventMessage", content);
            _explicitBroadcastSender.Send(requestUploadIntent);
        }        

        /// <summary>
        /// Returns null when the extra is missing, and callers rely on that null, for example
        /// SubmitMonitoring's fallback.
        /// </summary>
        private string TryGetStringExtra(Intent intent, string extraDataName)
        {
            return intent.GetStringExtra(extraDataName);
        }
    }
}
