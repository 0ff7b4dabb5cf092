/*
 * Keeps a single process-wide object that manages the push notification server connection for an
 * Android service and reports its results as broadcasts. Connect saves the incoming intent's
 * connection settings, with plain values in shared preferences and the password and session id in
 * SecurityKeysHandler, then runs ConnectAsync on a background task. ConnectAfterKilledBySystem and
 * KeepAlive rebuild an intent from those saved values and take the same path. ConnectAsync moves
 * the service to the foreground, replaces the ConnectionWrapper and connects, while network
 * changes and the wrapper's resend event reconnect the existing wrapper. Init must run before any
 * of this, because it supplies the context and the broadcast sender, and _actualTaskConnect is
 * shared state that stops a second connect from starting while one is pending.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using DalleZo.AndroidServices.Core;
using DalleZo.AndroidServices.Core.Communication;
using DalleZo.AndroidServices.Core.IntermediateResults;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace AndroidPushNotificationService
{
    /// <summary>
    /// Класс для работы с подключениями Push нотификаций.
    /// </summary>
    public class AndroidPushNotification
    {
        /// <summary>
        /// Name of the shared preferences file that holds the last connect parameters, written by
        /// SaveIntentInformationToSettingsAsync and read back by CreateIntentForConnectAsync.
        /// </summary>
        private const string LastConnectIntent = "LastPushNotificationConnect";

        /// <summary>
        /// Private, so the object is only obtained through Instance; the SecurityKeysHandler
        /// created here stores the password and the session id.
        /// </summary>
        private AndroidPushNotification()
        {
            _securityKeysHandler = new SecurityKeysHandler();
        }

        /// <summary>
        /// Key of the session id in SecurityKeysHandler; a non-blank value under this key is what
        /// ServiceWasInitialized treats as an initialized service.
        /// </summary>
        private readonly string _lastInitializeSessionIdKey = "LastPushNotificationConnectSessionId";

        /// <summary>
        /// Обработчик явных броадкастов.
        /// </summary>
        private ExplicitBroadcastSender _explicitBroadcastSender;

        /// <summary>
        /// Serial number taken from the intent of the last ConnectAsync call and reused by
        /// ConnectInternalAsync and ReconnectAsync.
        /// </summary>
        private string _deviceSerialNumber;

        /// <summary>
        /// Проверка соединения с сетью.
        /// </summary>
        private AndroidNetworkConnectivity _androidNetworkConnectivity;

        /// <summary>
        /// Обработчик подключия.
        /// </summary>
        private Communication.ConnectionWrapper _connectionWrapper;

        /// <summary>
        /// Выполняющаяся задача подключения.
        /// </summary>
        private Task _actualTaskConnect;

        /// <summary>
        /// Application context stored by Init, used for notifications and the connection settings.
        /// </summary>
        private Context _context;
        /// <summary>
        /// May stay null when Init is given no service, in which case foreground start and StopSelf
        /// are skipped.
        /// </summary>
        private Service _service;
        private readonly SecurityKeysHandler _securityKeysHandler;
        /// <summary>
        /// Cached result of ServiceWasInitialized: null until first asked, then kept for the life
        /// of the instance, so a session id saved later by Connect does not change it.
        /// </summary>
        private bool? _serviceWasInitialized;

        /// <summary>
        /// Created on the first read of Instance, with no locking around the check.
        /// </summary>
        private static AndroidPushNotification _instance;

        /// <summary>
        /// Возвращает экземпляр класса.
        /// </summary>
        public static AndroidPushNotification Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AndroidPushNotification();
                }

                return _instance;
            }
        }

        /// <summary>
        /// True while the last started connect task is unfinished; faulted, canceled and completed
        /// tasks count as not running.
        /// </summary>
        private bool TaskConnectRunning
        {
            get
            {
                if (_actualTaskConnect != null)
                {
                    // Task.Run with an async lambda returns a proxy task that stays in
                    // WaitingForActivation until the lambda finishes, so that status must count as
                    // running along with Running and WaitingToRun.
                    if (_actualTaskConnect.Status.Equals(TaskStatus.Running) ||
                        _actualTaskConnect.Status.Equals(TaskStatus.WaitingForActivation) ||
                        _actualTaskConnect.Status.Equals(TaskStatus.WaitingToRun))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Выполняет установку входных параметров: контекст и сервис.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="service">Сервис.</param>
        public void Init(Context context, Service service)
        {
            // The application context is kept instead of the passed one, because this object lives
            // as long as the process.
            _context = context.ApplicationContext;
            _explicitBroadcastSender = new ExplicitBroadcastSender(_context);
            // A null service keeps the previously stored one, so a later Init without a service
            // does not clear it.
            _service = service ?? _service;
        }

        /// <summary>
        /// Выполняет действия при перезапуске сервиса операционной системой
        /// или подключение после завершения приложения пользователем.
        /// </summary>
        public void ConnectAfterKilledBySystem()
        {
            PushNotificationService.Logger.LogNotice("Connect after killed by system start");
            // Reconnects only when a session id was saved by an earlier Connect; otherwise the
            // call only logs.
            if (ServiceWasInitialized())
            {
                PushNotificationService.Logger.LogNotice("Service was initialized");
                CreateBroadcastReceiverIfNeeded();
                if (CanConnectService())
                {
                    // Blocks the calling thread until the saved values are read; the rebuilt
                    // intent carries the settings of the last Connect.
                    var lastConnectIntent = CreateIntentForConnectAsync().Result;
                    _actualTaskConnect =
                        Task.Run(async () => { await ConnectAsync(lastConnectIntent); });
                }
            }
            else
            {
                PushNotificationService.Logger.LogNotice("Service was not initialized");
            }

            PushNotificationService.Logger.LogNotice("Connect after killed by system finish");
        }

        /// <summary>
        /// Устанавливает подключения с сервером сообщений.
        /// </summary>
        /// <param name="intent">Входной интент.</param>
        public void Connect(Intent intent)
        {
            PushNotificationService.Logger.LogNotice("Connect Start");
            CreateBroadcastReceiverIfNeeded();

            PushNotificationService.Logger.LogNotice("Save intent information to application settings before");
            // The save is awaited before connecting so that a restart or KeepAlive can rebuild the
            // same intent and ConnectInternalAsync reads this session id; it happens even when no
            // new connect is started below.
            SaveIntentInformationToSettingsAsync(intent).Wait();
            PushNotificationService.Logger.LogNotice("Save intent information to application settings after");
            // While a previous connect task is pending, nothing is started, although the new
            // parameters are already saved and will be used by the next rebuilt intent.
            if (CanConnectService())
            {
                _actualTaskConnect = Task.Run(async () => { await ConnectAsync(intent); });
            }
        }

        /// <summary>
        /// Выполняет проверку подключений и при необходимости переподключается к серверу сообщений.
        /// </summary>
        public void KeepAlive()
        {
            PushNotificationService.Logger.LogNotice("KeepAlive Start");
            // Stops here when no session id was ever saved, when the wrapper reports a live
            // connection, or below when a connect is already pending.
            if (!ServiceWasInitialized())
                return;

            if (_connectionWrapper is {IsConnected: true})
                return;

            CreateBroadcastReceiverIfNeeded();
            if (!CanConnectService())
                return;

            PushNotificationService.Logger.LogNotice("Connect after KeepAlive start");
            // Unlike the network-change path, this goes through ConnectAsync and so builds a new
            // wrapper from the saved settings.
            var lastConnectIntent = CreateIntentForConnectAsync().Result;
            _actualTaskConnect =
                Task.Run(async () => { await ConnectAsync(lastConnectIntent); });
        }

        /// <summary>
        /// Выполняет закрытия подключения с сервером сообщений.
        /// </summary>
        /// <param name="intent">Входной интент.</param>
        public void Disconnect(Intent intent)
        {
            PushNotificationService.Logger.LogNotice("Disconnect start");
            // The returned task is not awaited, so this method returns and logs its finish before
            // the connection close has necessarily completed.
            DisposeConnectionAsync();
            PushNotificationService.Logger.LogNotice("Disconnect finish");
        }

        /// <summary>
        /// Выполняет отправку сообщения об необработанных записях промежуточных результатов распознавания.
        /// </summary>
        /// <param name="intent">Входной интент.</param>
        public void GetIntermediateResults(Intent intent)
        {
            PushNotificationService.Logger.LogNotice("GetIntermediateResults start");
            // Sends no request to the server; it rebroadcasts the locally stored intermediate
            // results.
            ProcessNotProcessedIntermediateResults();
            PushNotificationService.Logger.LogNotice("GetIntermediateResults finish");
        }

        /// <summary>
        /// Создает BroadcastReceiver, если он ранее не был создан.
        /// </summary>
        private void CreateBroadcastReceiverIfNeeded()
        {
            // Creates and subscribes the network watcher only once, so repeated calls do not
            // attach OnNetworkStatusChanged more than once.
            if (_androidNetworkConnectivity is null)
            {
                _androidNetworkConnectivity = new AndroidNetworkConnectivity();
                _androidNetworkConnectivity.NetworkStatusChanged += OnNetworkStatusChanged;
            }
        }

        /// <summary>
        /// Обработчик событий запроса на пересоздание подключения.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Параметры события.</param>
        private async void HandleOnResendRequest(object sender, EventArgs e)
        {
            // Raised by the current wrapper; reconnects that same wrapper instead of building a
            // new one.
            PushNotificationService.Logger.LogNotice("Resend request start");
            await ReconnectAsync();
            PushNotificationService.Logger.LogNotice("Resend request finish");
        }

        /// <summary>
        /// Сохраняет данные из интента в настройки приложения.
        /// </summary>
        /// <param name="intent">Входной интент.</param>
        private async Task SaveIntentInformationToSettingsAsync(Intent intent)
        {
            // A missing extra yields null, and putting a null string removes that preference key,
            // so a later read returns the empty default; nothing is written until Commit at the
            // end.
            var contextPreference =
                Android.App.Application.Context.GetSharedPreferences(LastConnectIntent, FileCreationMode.Private);
            var contextEdit = contextPreference.Edit();

            string tmpValue = TryGetStringExtra(intent, "ServerPath");
            contextEdit.PutString("ServerPath", tmpValue);

            tmpValue = TryGetStringExtra(intent, "BasicAuthLogin");
            contextEdit.PutString("BasicAuthLogin", tmpValue);

            // A missing password is stored as an empty string in the key handler.
            await _securityKeysHandler.SetValueAsync("BasicAuthPassword",
                TryGetStringExtra(intent, "BasicAuthPassword") ?? string.Empty);
            // Removes any password left in the preferences file, so it is kept only in the key
            // handler.
            contextEdit.Remove("BasicAuthPassword");

            tmpValue = TryGetStringExtra(intent, "CertificateAlias");
            contextEdit.PutString("CertificateAlias", tmpValue);

            // A missing session id is stored as an empty string, which ServiceWasInitialized then
            // reads as not initialized.
            await _securityKeysHandler.SetValueAsync(_lastInitializeSessionIdKey,
                TryGetStringExtra(intent, "SessionId") ?? string.Empty);

            tmpValue = TryGetStringExtra(intent, "DeviceId");
            contextEdit.PutString("DeviceId", tmpValue);

            tmpValue = TryGetStringExtra(intent, "DeviceSerialNumber");
            contextEdit.PutString("DeviceSerialNumber", tmpValue);

            contextEdit.Commit();
        }

        /// <summary>
        /// Создает интент, который будет использоваться для Reconnect с сетью сервера.
        /// </summary>
        private async Task<Intent> CreateIntentForConnectAsync()
        {
            // Every missing value becomes an empty string, so the rebuilt intent always has each
            // key.
            var lastIntent = new Intent();
            var contextPreference =
                Android.App.Application.Context.GetSharedPreferences(LastConnectIntent, FileCreationMode.Private);
            if (contextPreference != null)
            {
                var tmpValue = contextPreference.GetString("ServerPath", string.Empty);
                lastIntent.PutExtra("ServerPath", tmpValue);

                tmpValue = contextPreference.GetString("BasicAuthLogin", string.Empty);
                lastIntent.PutExtra("BasicAuthLogin", tmpValue);

                // The key handler is read first; the preferences entry is used only when it
                // returns null.
                tmpValue = await _securityKeysHandler.GetValueAsync("BasicAuthPassword") ??
                           contextPreference.GetString("BasicAuthPassword", string.Empty);
                lastIntent.PutExtra("BasicAuthPassword", tmpValue);

                tmpValue = contextPreference.GetString("CertificateAlias", string.Empty);
                lastIntent.PutExtra("CertificateAlias", tmpValue);

                lastIntent.PutExtra("SessionId",
                    await _securityKeysHandler.GetValueAsync(_lastInitializeSessionIdKey) ?? string.Empty);

                tmpValue = contextPreference.GetString("DeviceId", string.Empty);
                lastIntent.PutExtra("DeviceId", tmpValue);

                tmpValue = contextPreference.GetString("DeviceSerialNumber", string.Empty);
                lastIntent.PutExtra("DeviceSerialNumber", tmpValue);
            }

            return lastIntent;
        }

        private bool ServiceWasInitialized()
        {
            // Blocks on the key handler read; a null, empty or whitespace session id gives false.
            _serviceWasInitialized ??=
                !string.IsNullOrWhiteSpace(_securityKeysHandler.GetValueAsync(_lastInitializeSessionIdKey).Result);

            return _serviceWasInitialized.Value;
        }

        /// <summary>
        /// Устанавливает подключение в сети Push нотификаций.
        /// </summary>
        /// <param name="intent">Входной интент.</param>
        private async Task ConnectAsync(Intent intent)
        {
            try
            {
                PushNotificationService.Logger.LogNotice("Connect start");
                var notificationDescription = TryGetStringExtra(intent, "notificationDescription");
                // The service is placed in the foreground before the wrapper is built and before
                // any network work.
                StartServiceInForeground(notificationDescription);
                var deviceSerialNumber = TryGetStringExtra(intent, "DeviceSerialNumber");

                // Must precede ConnectInternalAsync, which uses the new _connectionWrapper.
                InitializePushNotificationConnection(intent);
                _deviceSerialNumber = deviceSerialNumber;
                await ConnectInternalAsync();
                PushNotificationService.Logger.LogNotice("Connect finish");
            }
            catch (Exception e)
            {
                PushNotificationService.Logger.LogNotice("Connect failed. Details: {0}", e.ToString());
                // The rethrow faults the connect task, which TaskConnectRunning then reports as
                // not running, so a later call may try again.
                throw;
            }
        }

        /// <summary>
        /// Выполняет инициализацию подключений сервиса Push сообщений.
        /// </summary>
        private void InitializePushNotificationConnection(Intent intent)
        {
            PushNotificationService.Logger.LogNotice("Initialize of push notification connection start");

            var serverUrl = TryGetStringExtra(intent, "ServerPath");
            PushNotificationService.Logger.LogNotice("Server url: " + serverUrl);

            var login = TryGetStringExtra(intent, "BasicAuthLogin");
            var password = TryGetStringExtra(intent, "BasicAuthPassword");
            ServerCredential credential;
            // A credential is created unless both values are null or empty; for example, login
            // "user" with no password gives a credential with a null password.
            if (string.IsNullOrEmpty(login) && string.IsNullOrEmpty(password))
            {
                credential = null;
            }
            else
            {
                credential = new ServerCredential();
                credential.UserName = login;
                credential.Password = password;
            }

            var certificateAlias = TryGetStringExtra(intent, "CertificateAlias");
            var connectionWrapperSettings =
                new ConnectionInitSettings(_context, serverUrl, certificateAlias, credential);

            // The old wrapper is unsubscribed before disposal so that a late
            // ReconnectAndResendRequests event from it does not trigger a reconnect.
            if (_connectionWrapper != null)
            {
                _connectionWrapper.ReconnectAndResendRequests -= HandleOnResendRequest;
                _connectionWrapper.Dispose();
            }

            // The SessionId extra must hold GUID text; a missing or malformed value throws here,
            // and ConnectAsync logs and rethrows it.
            _connectionWrapper = new Communication.ConnectionWrapper
            (
                UserSessionId.Create(new Guid(TryGetStringExtra(intent, "SessionId"))),
                connectionWrapperSettings,
                SendProcessedPushNotificationBroadcast,
                SendIsSynchronizedAnotherUserBroadcast,
                PushNotificationService.Logger
            );

            _connectionWrapper.ReconnectAndResendRequests += HandleOnResendRequest;

            PushNotificationService.Logger.LogNotice("Initialize of push notification connection finish");
        }

        /// <summary>
        /// Устанавливает подключение и загружает справочные данные сервиса Push сообщений.
        /// </summary>
        private async Task ConnectInternalAsync()
        {
            PushNotificationService.Logger.LogNotice("Connect and upload start");
            // The session id comes from the key handler, not from the intent; after Connect these
            // match because the save was awaited first, and an empty stored id makes the Guid
            // constructor throw.
            await _connectionWrapper.ConnectAsync(UserSessionId.Create(new Guid(await _securityKeysHandler.GetValueAsync(_lastInitializeSessionIdKey) ?? string.Empty)), _deviceSerialNumber);
            PushNotificationService.Logger.LogNotice("Connect finish");
        }

        /// <summary>
        /// Переподключается к сети сервера.
        /// </summary>
        private async Task ReconnectAsync()
        {
            PushNotificationService.Logger.LogNotice("Reconnect and upload start");
            // Copied once so the rest of the method works on the wrapper present at the call; when
            // no connect has built one yet, nothing is done.
            var connectionWrapper = _connectionWrapper;
            if (connectionWrapper != null)
            {
                // Both callers are async void handlers, so a failed reconnect is logged here
                // rather than escaping and crashing the process.
                try
                {
                    await connectionWrapper.ReconnectAsync(UserSessionId.Create(new Guid(await _securityKeysHandler.GetValueAsync(_lastInitializeSessionIdKey) ?? string.Empty)), _deviceSerialNumber);
                }
                catch (Exception ex)
                {
                    PushNotificationService.Logger.LogNotice("Reconnect failed. Details: " + ex);
                }
            }
        }

        /// <summary>
        /// Обрабатывает событие изменения состояния сети.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Параметры события.</param>
        private async void OnNetworkStatusChanged(object sender, EventArgs e)
        {
            PushNotificationService.Logger.LogNotice("Network status changed");
            // Logged before the check below, which uses the same two values.
            PushNotificationService.Logger.LogNotice("Connection task is running:  " + TaskConnectRunning);
            PushNotificationService.Logger.LogNotice("State of broadcast receiver: " +
                                                     _androidNetworkConnectivity.State);

            // Reconnects only when no connect task is pending and the network is not Unavailable.
            if (CanReconnectService())
            {
                PushNotificationService.Logger.LogNotice("Network status changed: Reconnect start");
                await ReconnectAsync();
                PushNotificationService.Logger.LogNotice("Network status changed: Reconnect finish");
            }
        }

        /// <summary>
        /// Проверяет возможность переподключения сервиса.
        /// </summary>
        /// <returns>Результат проверки.</returns>
        private bool CanReconnectService()
        {
            // _androidNetworkConnectivity is non-null here because this is reached only from its
            // own event.
            return !TaskConnectRunning && !_androidNetworkConnectivity.State.Equals(NetworkState.Unavailable);
        }

        /// <summary>
        /// Проверяет возможность подключения сервиса.
        /// </summary>
        /// <returns>Результат проверки.</returns>
        private bool CanConnectService()
        {
            // Unlike CanReconnectService, the network state is not checked before a full connect.
            return !TaskConnectRunning;
        }

        /// <summary>
        /// Размещает сервис как foreground.
        /// </summary>
        /// <param name="notificationDescription">Описание уведомления.</param>
        private void StartServiceInForeground(string notificationDescription)
        {
            // Does nothing when Init received no service.
            if (_service != null)
            {
                var androidServicesNotificationsManager = AndroidServicesNotificationsManager.Instance;
                var notificationManager = (NotificationManager) _context.GetSystemService(Context.NotificationService);

                var notification = androidServicesNotificationsManager.GetUpdatedNotification(_context,
                    notificationManager,
                    AndroidServiceType.PushNotification, true, notificationDescription,
                    PushNotificationService.Logger);

                // Android 14 (API 34) and newer expect a foreground service type, so the data-sync
                // type is passed there; older versions use the overload without it.
                if (Build.VERSION.SdkInt > BuildVersionCodes.Tiramisu)
                {
                    _service.StartForeground(androidServicesNotificationsManager.NotificationId, notification,
                        ForegroundService.TypeDataSync);
                }
                else
                {
                    _service.StartForeground(androidServicesNotificationsManager.NotificationId, notification);
                }
            }
        }

        /// <summary>
        /// Отправляет broadcast с обработанным push сообщением.
        /// </summary>
        /// <param name="notification">Обработанное put сообщение.</param>
        /// <param name="sessionId">Идентификатор сессии.</param>
        /// <param name="intentFilter">Действие интента.</param>
        private void SendProcessedPushNotificationBroadcast(string notification, Guid sessionId, string intentFilter)
        {
            // Passed to the wrapper as a callback: the action comes from the caller, the message
            // goes under "FiredEventMessage" and the session id as text under Constants.SessionId.
            var broadcastIntent = new Intent(intentFilter);
            broadcastIntent.PutExtra("FiredEventMessage", notification);
            broadcastIntent.PutExtra(Constants.SessionId, sessionId.ToString());

            _explicitBroadcastSender.Send(broadcastIntent);
        }

        /// <summary>
        /// Отправляет broadcast с информацией об установленной синхронной сессии.
        /// </summary>
        /// <param name="isSynchronized">Флаг синхронного использования.</param>
        private void SendIsSynchronizedAnotherUserBroadcast(bool isSynchronized)
        {
            // Passed to the wrapper as a callback that reports the connection state flag.
            var broadcastIntent = new Intent(ActionTypeName.ConnectionState);
            broadcastIntent.PutExtra("isAnotherUserSynchronized", isSynchronized);

            _explicitBroadcastSender.Send(broadcastIntent);
        }

        /// <summary>
        /// Пытается получить данные из интента. Возвращает null, если такие данные отсуствуют.
        /// </summary>
        /// <param name="intent">Входной интент.</param>
        /// <param name="extraDataName">Имя данных.</param>
        private string TryGetStringExtra(Intent intent, string extraDataName)
        {
            // Returns null when the extra is absent, which the callers check or replace with empty
            // strings.
            return intent.GetStringExtra(extraDataName);
        }

        /// <summary>
        /// Выполняет закрытие установленных подключений сервиса Push сообщений.
        /// </summary>
        private async Task DisposeConnectionAsync()
        {
            PushNotificationService.Logger.LogNotice("Dispose connection start");
            // Only the connection is closed; the wrapper object and _actualTaskConnect are left as
            // they are.
            if (_connectionWrapper != null)
            {
                await _connectionWrapper.DisposeConnectionAsync();
            }

            StopServiceIfItWasNotInitializedBefore();
            PushNotificationService.Logger.LogNotice("Dispose connection");
        }

        /// <summary>
        /// Останавливает сервис если он был запущен не после его инициализации.
        /// </summary>
        private void StopServiceIfItWasNotInitializedBefore()
        {
            // Stops the service only when no session id was saved, so a service started just for
            // this request ends while an initialized one keeps running.
            if (_service != null && !ServiceWasInitialized())
            {
                _service.StopSelf();
            }
        }

        /// <summary>
        /// Обрабатывает не обработанные записи промежуточных результатов распознавия.
        /// </summary>
        private void ProcessNotProcessedIntermediateResults()
        {
            // A new store reads every saved result; each is wrapped as notification XML and
            // broadcast with the intermediate-result action, and the store is not cleared here.
            var notProcessedIntermediateResults =
                new IntermediateResultStore(PushNotificationService.Logger).GetStoredIntermediateRecognitionResults();
            foreach (IntermediateResult intermediateResult in notProcessedIntermediateResults)
            {
                SendProcessedPushNotificationBroadcast(
                    Communication.ConnectionWrapper.GetIntermediateResultNotificationXml(intermediateResult.SessionId,
                        intermediateResult.Data), intermediateResult.SessionId, ActionTypeName.DirIntermediateResultAvailable);
            }
        }
    }
}
