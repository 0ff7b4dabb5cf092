/*
 * Keeps one process-wide hub connection to the server's push notification service, authenticates
 * it with the session token and device serial number, and processes the notifications it delivers.
 * Connect cancels any earlier attempt and starts a new one under _semaphore; ConnectAsync checks
 * licence and permissions, starts the hub and posts an authentication request, and retries after
 * 30 seconds when the hub will not start. Hub Closed and Error events, and the network coming
 * back, trigger Reconnect (stop, then connect again), while Reconnected only re-authenticates.
 * Incoming messages are stored, acknowledged with a DELETE request and then dispatched by type,
 * and stored ones are replayed after each connect attempt under a second semaphore.
 */
using Microsoft.AspNet.SignalR.Client.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Dir;
using Ixritec.ApplicationLayer.Users;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.PushNotifications.Contract;

namespace Ixritec.ApplicationLayer.PushNotifications
{
    internal class PushNotificationService
    {
        /// <summary>
        /// Created lazily on the first read of Instance and kept for the rest of the process.
        /// </summary>
        private static PushNotificationService _instance;
        /// <summary>
        /// Lock for Connect, so cancelling the old token source, creating a new one and starting
        /// the attempt happen as one step.
        /// </summary>
        private static object _key = new object();
        private readonly PushNotificationServiceStore _pushNotificationServiceStore;
        /// <summary>
        /// Used as an async mutex (initial count 1) around connecting, stopping and
        /// re-authenticating, so only one of them changes hub state at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// Serializes live and stored notification processing with each other and with changes to
        /// _allowProcessPushNotification.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreProcessPushNotification;
        private readonly INetworkConnectivity _networkConnectivity;
        /// <summary>
        /// Set to true only after both the hub start and the authentication succeed; cleared by
        /// StopAsync.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Starts false, so the first status change that reports the network as available triggers
        /// a reconnect.
        /// </summary>
        private bool _lastIsNetworkAvailable;
        /// <summary>
        /// Hub connection id captured after a successful start; Authenticate sends nothing while it
        /// has no value.
        /// </summary>
        private Guid? _connectionId;
        /// <summary>
        /// While false, incoming messages are neither stored nor processed, and stored ones stay in
        /// the store untouched.
        /// </summary>
        private bool _allowProcessPushNotification;
        private IHubConnection _pushNotificationServiceHubConnection;
        /// <summary>
        /// Each Connect cancels the previous source, which abandons an earlier attempt still
        /// waiting on _semaphore or a 30-second retry that has not yet fired.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private PushNotificationService()
        {
            _isConnected = false;
            _allowProcessPushNotification = true;
            _pushNotificationServiceStore = new PushNotificationServiceStore();
            _networkConnectivity = ApplicationSessionContext.Instance.NetworkConnectivityFactory.Create();
            // Subscribed for the lifetime of the instance; the handler reconnects when the network
            // becomes available again.
            _networkConnectivity.NetworkStatusChanged += NetworkConnectivityHandleOnNetworkStatusChanged;
            _semaphore = new SemaphoreSlim(1);
            _semaphoreProcessPushNotification = new SemaphoreSlim(1);
        }
        internal static PushNotificationService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PushNotificationService();
                }
                return _instance;
            }
        }
        internal bool IsConnected
        {
            get
            {
                return _isConnected;
            }
        }
        internal void Connect()
        {
            lock (_key)
            {
                // Stops a pending earlier attempt before the new one starts.
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                }
                _cancellationTokenSource = new CancellationTokenSource();
                // This call is not awaited, so Connect returns as soon as the attempt reaches its
                // first await, and IsConnected can still be false right afterwards.
                ConnectToPushNotificationService(_cancellationTokenSource.Token);
            }
        }
        internal async Task<bool> Authenticate()
        {
            bool authenticated = false;
            Ixritec.ApplicationLayer.Core.Security.Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            string deviceSerialNumber = ApplicationSessionContext.Instance.DeviceInformation.DeviceSerialNumber;
            // Without a hub connection id or a session token, no request is made and the result is
            // false.
            if (_connectionId.HasValue && token != null)
            {
                string url = CreatePushNotificationServiceUrl("/AuthenticateToPushNotification");
                try
                {
                    PushNotificationAuthenticationRequest deviceAuthenticationRequest = new PushNotificationAuthenticationRequest
                    {
                        ConnectionId = _connectionId.Value,
                        UserSessionId = token.SessionId,
                        DeviceSerialNumber = deviceSerialNumber
                    };
                    // Any exception, including a non-success status raised by
                    // EnsureSuccessStatusCode, is logged as a warning below and leaves the result
                    // false.
                    authenticated = await PostAuthenticationRequestAsync(deviceAuthenticationRequest, url);
                }
                catch (Exception ex)
                {
                    ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
                }
            }
            return authenticated;
        }
        internal async Task SetAllowProcessPushNotification(bool allowProcessPushNotification)
        {
            await _semaphoreProcessPushNotification.WaitAsync();
            try
            {
                _allowProcessPushNotification = allowProcessPushNotification;
            }
            finally
            {
                _semaphoreProcessPushNotification.Release();
            }
        }
        internal async Task StopAsync()
        {
            // Waits for any connect attempt or re-authentication in progress before stopping the
            // hub.
            await _semaphore.WaitAsync();
            try
            {
                StopHubConnection();
                _isConnected = false;
            }
            finally
            {
                _semaphore.Release();
            }
        }
        private async void ConnectToPushNotificationService(CancellationToken cancellationToken)
        {
            try
            {
                // The wait is cancellable; when a newer Connect cancels the token, the
                // OperationCanceledException skips this attempt and is swallowed below.
                await _semaphore.WaitAsync(cancellationToken);
                try
                {
                    // An attempt made while already connected does nothing.
                    if(!_isConnected)
                    {
                        await ConnectAsync(cancellationToken);
                    }                    
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            catch (OperationCanceledException) { }
            // Runs after every attempt, whether it connected, was skipped or was cancelled; the
            // method checks _isConnected and network availability itself.
            ProcessFailedNotificationsAndUploads();
        }
        private async Task<bool> PostAuthenticationRequestAsync(PushNotificationAuthenticationRequest request, string url)
        {
            // The request is serialized into a memory stream and rewound to position 0, so the
            // content is sent from its start.
            NetworkDataSerializer serializer = new NetworkDataSerializer();
            using (Stream streamToSend = new MemoryStream())
            {
                serializer.Serialize(streamToSend, request);
                streamToSend.Position = 0;
                INetworkClientFactory networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
                using (INetworkClient networkClient = networkClientFactory.Create(null, null))
                {
                    NetworkClientStreamContent networkClientContent = new NetworkClientStreamContent(streamToSend) { ContentType = "application/xml" };
                    using (IHttpResponseMessage response = await networkClient.PostAsync(url, networkClientContent))
                    {
                        // A non-success status throws here, which Authenticate turns into a false
                        // result.
                        response.EnsureSuccessStatusCode();
                        using (Stream responseStream = await response.AsStreamForReadAsync())
                        using (Stream memoryStream = ToMemoryStreamForReadAsync(responseStream))
                        {
                            bool authenticationSucceeded = serializer.Deserialize<bool>(memoryStream);
                            // The server returns a boolean. On failure, an Authentication-Status
                            // header of FullSynchronizationNeeded flags that another user is
                            // synchronized; on success the flag is reset to false.
                            ApplicationSessionContext.Instance.SetIsAnotherUserSynchronized(!authenticationSucceeded && IsSynchronizedAnotherUser(response));
                            return authenticationSucceeded;
                        }
                    }
                }
            }
        }
        private async void ProcessFailedNotificationsAndUploads()
        {
            // The same platforms are excluded as in ConnectAsync, where the hub is never started
            // on Windows or AndroidTablet, so nothing is replayed on those platforms.
            if (ApplicationSessionContext.Instance.PlatformType != PlatformType.Windows && 
                ApplicationSessionContext.Instance.PlatformType != PlatformType.AndroidTablet && _isConnected &&
                _networkConnectivity.GetIsNetworkAvailable())
            {
                await ProcessStoredPushNotifications();
                // Pending directory uploads are started only when the upload presenter runs in
                // background mode.
                if(ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background))
                {
                    ApplicationSessionContext.Instance.DirUploader.UploadMetaDataAndPhotos();
                }
            }
        }
        private async Task ConnectAsync(CancellationToken cancellationToken)
        {
            if (!_isConnected)
            {
                // Connection requires a token, online authentication, allowed task scheduling, and
                // either a directory licence with monitoring permission or customer create or edit
                // permission.
                if (await CanConnectToServiceAsync())
                {
                    if (ApplicationSessionContext.Instance.PlatformType != PlatformType.Windows && ApplicationSessionContext.Instance.PlatformType != PlatformType.AndroidTablet)
                    {
                        string pushNotificationServiceHubUrl = CreatePushNotificationServiceHubUrl();
                        // Uses the session's shared hub connection object and routes its incoming
                        // messages to ProcessPushNotification.
                        SetHubConnection();
                        _pushNotificationServiceHubConnection.CreateHub(pushNotificationServiceHubUrl);
                        IHttpClient httpClient = ApplicationSessionContext.Instance.PushNotificationHttpClientFactory.Create(pushNotificationServiceHubUrl);
                        if (await TryStartPushNotificationHub(httpClient))
                        {
                            if (await Authenticate())
                            {
                                _isConnected = true;
                            }
                            else
                            {
                                // The hub is stopped with its events unhooked, so no retry is
                                // scheduled on this path; only a later Connect or a change in
                                // network state starts a new attempt.
                                StopHubConnection();
                                ApplicationSessionContext.Instance.Logger.LogNoticeAsync("Push notification service ConnectAsync authentication failed");
                            }
                        }
                        else
                        {
                            // A retry is scheduled only while the network is up; otherwise the
                            // network-status handler reconnects once the network returns.
                            if (_networkConnectivity.GetIsNetworkAvailable())
                            {
                                // The task is not awaited, so the retry runs detached after this
                                // attempt releases _semaphore. If the token is cancelled before or
                                // during the 30000 ms delay, the retry ends by throwing inside
                                // that task.
                                Task.Run(async () =>
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    await Task.Delay(30000);
                                    cancellationToken.ThrowIfCancellationRequested();
                                    ConnectToPushNotificationService(cancellationToken);
                                });
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// After the hub reconnects on its own, only authentication is repeated, under _semaphore
        /// so it cannot interleave with a connect or stop.
        /// </summary>
        private async void HandleOnReconnected(object sender, EventArgs e)
        {
            bool authenticated;
            await _semaphore.WaitAsync();
            try
            {
                authenticated = await Authenticate();
            }
            finally
            {
                _semaphore.Release();
            }
            // Reconnect is called after the semaphore is released, because its StopAsync waits on
            // the same non-reentrant semaphore.
            if (!authenticated)
            {
                Reconnect();
            }
        }
        /// <summary>
        /// Both hub errors and closures are handled with a full stop and a fresh connect.
        /// </summary>
        private void HandleOnError(object sender, Exception e)
        {
            Reconnect();
        }
        private void HandleOnClosed(object sender, EventArgs e)
        {
            Reconnect();
        }
        private void NetworkConnectivityHandleOnNetworkStatusChanged(object sender, EventArgs e)
        {
            bool futureStateIsNetworkAvailable = _networkConnectivity.GetIsNetworkAvailable();
            // Only a change from unavailable to available reconnects. For example, false then true
            // reconnects, true then true does nothing, and true then false just records false.
            if (!_lastIsNetworkAvailable && futureStateIsNetworkAvailable)
            {
                _lastIsNetworkAvailable = true;
                Reconnect();
            }
            else
            {
                _lastIsNetworkAvailable = futureStateIsNetworkAvailable;
            }
        }
        private async Task<bool> TryStartPushNotificationHub(IHttpClient httpClient)
        {
            bool pushNotificationServiceStarted = true;
            try
            {
                await _pushNotificationServiceHubConnection.Start(httpClient);
                // The connection id is read and the event handlers are attached only after Start
                // succeeds.
                _connectionId = _pushNotificationServiceHubConnection.ConnectionId;
                _pushNotificationServiceHubConnection.Closed += HandleOnClosed;
                _pushNotificationServiceHubConnection.Error += HandleOnError;
                _pushNotificationServiceHubConnection.Reconnected += HandleOnReconnected;
                ApplicationSessionContext.Instance.Logger.LogNoticeAsync($"TryStartPushNotificationHub connected: {_connectionId}");
            }
            catch (Exception ex) 
            { 
                ApplicationSessionContext.Instance.Logger.LogWarningAsync("TryStartPushNotificationHub exception {0}", new object[] { ex.ToString() });
                pushNotificationServiceStarted = false;
                // On failure the hub is stopped and unhooked, with any exception from stopping
                // logged rather than thrown.
                TryStopHubConnection();
            }
            return pushNotificationServiceStarted;
        }
        private static string CreatePushNotificationServiceHubUrl()
        {
            string serverBasePath = ApplicationSessionContext.Instance.ServerBasePath;
            // Trailing slashes are trimmed, so "base/" and "base" both give
            // "base/WebConsole/Addons/PushNotificationService".
            serverBasePath = serverBasePath.TrimEnd('/');
            return $"{serverBasePath}/WebConsole/Addons/PushNotificationService";
        }
        private static string CreatePushNotificationServiceUrl(string method)
        {
            string serverBasePath = ApplicationSessionContext.Instance.ServerBasePath;
            serverBasePath = serverBasePath.TrimEnd('/');
            // The leading slash of method is trimmed, so "/AuthenticateToPushNotification" becomes
            // ".../PushNotificationService.svc/AuthenticateToPushNotification".
            return $"{serverBasePath}/WebConsole/Addons/PushNotificationService/PushNotificationService.svc/{method.TrimStart('/')}";
        }
        private async Task<bool> CanConnectToServiceAsync()
        {
            Ixritec.ApplicationLayer.Core.Security.Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            bool schedulerAllowScheduleTasks = CustomTaskScheduler.AllowScheduleTasks;
            // The licence and permission checks run only when the scheduler allows tasks;
            // otherwise the result is false without them.
            if (schedulerAllowScheduleTasks)
            {
                bool existUserWithDirLicense = await ExistUserWithDirLicenseAsync();
                if (!existUserWithDirLicense)
                {
                    // Customer create or edit permission is an alternative when the user has no
                    // directory licence or monitoring permission.
                    existUserWithDirLicense = await HasPermissionToCreateOrEditCustomerAsync();
                }                
                schedulerAllowScheduleTasks = existUserWithDirLicense;
            }
            return schedulerAllowScheduleTasks && token != null && !ApplicationSessionContext.Instance.IsAuthenticationOfflineMode;
        }
        private async Task<bool> ExistUserWithDirLicenseAsync()
        {
            bool existUser;
            try
            {
                User user = ApplicationSessionContext.Instance.CurrentUser;
                // A directory licence alone is not enough; the user must also be allowed to view
                // monitorings and shelf audits.
                existUser = user != null && user.BlUser.ExistsDirLicense;
                if (existUser)
                {
                    existUser = await user.Permissions.HasPermissionToViewMonitoringsAndShelfAuditsAsync();
                }
            }
            catch (ArgumentNullException)
            {
                existUser = false;
            }
            return existUser;
        }
        private async Task<bool> HasPermissionToCreateOrEditCustomerAsync()
        {
            bool hasPermission;
            try
            {
                User user = ApplicationSessionContext.Instance.CurrentUser;
                bool hasPermissionToCreateCustomer = user != null && await user.Permissions.HasPermissionToCreateCustomerAsync();
                bool hasPermissionToEditCustomer = user != null && await user.Permissions.HasPermissionToEditCustomerAsync();
                // Either permission is enough; with no current user both are false.
                hasPermission = hasPermissionToCreateCustomer || hasPermissionToEditCustomer;
            }
            catch (ArgumentNullException)
            {
                hasPermission = false;
            }
            return hasPermission;
        }
        private async Task ProcessStoredPushNotifications()
        {
            await _semaphoreProcessPushNotification.WaitAsync();
            try
            {
                if (_allowProcessPushNotification)
                {
                    // Every stored notification is acknowledged and dispatched in turn, one after
                    // another.
                    IEnumerable<StoredPushNotification> storedPushNotifications = _pushNotificationServiceStore.GetStoredPushNotifications();
                    foreach (StoredPushNotification storedPushNotification in storedPushNotifications)
                    {
                        await ProcessStoredPushNotification(storedPushNotification);
                    }
                }
            }
            finally
            {
                _semaphoreProcessPushNotification.Release();
            }
        }
        private async void ProcessPushNotification(string message)
        {
            // Deserialized before taking the semaphore; if processing is disallowed, the message
            // is then dropped without being stored.
            PushNotification pushNotification = PushNotification.Deserialize(message);
            await _semaphoreProcessPushNotification.WaitAsync();
            try
            {
                if (_allowProcessPushNotification)
                {
                    StoredPushNotification storedPushNotification = _pushNotificationServiceStore.SavePushNotificationIfNeeded(pushNotification);
                    // The live notification goes through the same acknowledge-and-dispatch path as
                    // a replayed stored one.
                    await ProcessStoredPushNotification(storedPushNotification);
                }
            }
            finally
            {
                _semaphoreProcessPushNotification.Release();
            }
        }
        private async Task ProcessStoredPushNotification(StoredPushNotification storedPushNotification)
        {
            // The acknowledgement comes first, and only acknowledged notifications are dispatched;
            // one still in Created stays in the store for the next replay.
            await TryAcknowledgeNotificationAsync(storedPushNotification);
            await ApplicationSessionContext.Instance.Logger.LogNoticeAsync("Push notification session Id:{0} message:{1}", new object[] { storedPushNotification.SessionId, storedPushNotification.Message });
            if (storedPushNotification.Status == StoredPushNotificationStatus.Acknowledged)
            {
                switch (storedPushNotification.Type)
                {
                    case PushNotificationType.DigitalImageRecognition:
                        // Removal is passed as a callback, so the repository decides when the
                        // stored entry is removed.
                        await DirRepository.Instance.ProcessDirPushNotificationAsync(storedPushNotification, _pushNotificationServiceStore.RemovePushNotification);
                        break;
                    case PushNotificationType.CustomerCreation:
                        // The entry is removed before the message is parsed, so a message that
                        // fails to parse is not replayed.
                        _pushNotificationServiceStore.RemovePushNotification(storedPushNotification);
                        CustomerModificationProcessedEventArgs customerModificationProcessedEventArgs = CreateCustomerModificationProcessedEventArgs(storedPushNotification);
                        ApplicationSessionContext.Instance.RaiseOnCustomerModificationProcessedEvent(customerModificationProcessedEventArgs);
                        break;
                    case PushNotificationType.DigitalImageRecognitionIntermediateResultsForMobileStitching:
                        // Intermediate stitching results are handled only in background upload
                        // mode with stitching allowed; otherwise the acknowledged entry stays
                        // stored and is dispatched again on a later replay.
                        if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background) &&
                            ApplicationSessionContext.Instance.AllowStitchDirPhoto)
                        {
                            await DirRepository.Instance.ProcessDirIntermediateResultsAsync(storedPushNotification,
                                                                                        _pushNotificationServiceStore.RemovePushNotification);
                        }
                        break;
                }   
            }
        }
        private async Task TryAcknowledgeNotificationAsync(StoredPushNotification storedPushNotification)
        {
            // Only notifications still in Created are acknowledged; any other status skips the
            // request.
            if (storedPushNotification.Status == StoredPushNotificationStatus.Created)
            {
                bool wasError = false;
                INetworkClientFactory networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
                using (INetworkClient networkClient = networkClientFactory.Create(null, null))
                {
                    // The notification's SessionId is sent as the pushNotificationId query
                    // parameter of a DELETE request.
                    string url = CreatePushNotificationServiceUrl($"/AcknowledgePushNotification?pushNotificationId={storedPushNotification.SessionId.ToString()}");
                    try
                    {
                        using (IHttpResponseMessage response = await networkClient.DeleteAsync(url))
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    catch
                    {
                        // Any failure leaves the status at Created, so a later replay tries the
                        // acknowledgement again.
                        wasError = true;
                    }
                    if (!wasError)
                    {
                        _pushNotificationServiceStore.ChangePushNotificationStatusToAcknowledged(storedPushNotification);
                    }
                }
            }
        }
        private async void Reconnect()
        {
            // Stopping is awaited before Connect, so the new attempt starts from a stopped hub
            // with _isConnected false.
            await StopAsync();
            Connect();
        }
        private void StopHubConnection()
        {
            // Stops only a hub that exists and is started; TryStopHubConnection below stops
            // regardless and swallows errors.
            if (_pushNotificationServiceHubConnection != null && _pushNotificationServiceHubConnection.IsStarted)
            {
                UnhookHubConnectionEventsAndStop();
            }
        }
        private void TryStopHubConnection()
        {
            try
            {
                if (_pushNotificationServiceHubConnection != null)
                {
                    UnhookHubConnectionEventsAndStop();
                }
            }
            catch(Exception ex) 
            {
                ApplicationSessionContext.Instance.Logger.LogWarningAsync("TryStopHubConnection exception {0}", new object[] { ex.ToString() });
            }
        }
        private void UnhookHubConnectionEventsAndStop()
        {
            // Handlers are detached before Stop, so a Closed or Error event raised while stopping
            // does not reach the handlers and start another reconnect.
            _pushNotificationServiceHubConnection.Closed -= HandleOnClosed;
            _pushNotificationServiceHubConnection.Error -= HandleOnError;
            _pushNotificationServiceHubConnection.Reconnected -= HandleOnReconnected;
            _pushNotificationServiceHubConnection.Stop();
        }
        private void SetHubConnection()
        {
            _pushNotificationServiceHubConnection = ApplicationSessionContext.Instance.HubConnection;
            _pushNotificationServiceHubConnection.SetProcessPushNotification(ProcessPushNotification);
        }
        private Stream ToMemoryStreamForReadAsync(Stream responseStream)
        {
            MemoryStream memoryStream = new MemoryStream();
            // Copies synchronously in 32768-byte chunks until Read returns 0, then rewinds the
            // copy so it is read from the start.
            byte[] buffer = new byte[32768];
            int bytesRead;
            while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                memoryStream.Write(buffer, 0, bytesRead);
            }
            memoryStream.Flush();
            memoryStream.Position = 0;
            return memoryStream;
        }
        private static CustomerModificationProcessedEventArgs CreateCustomerModificationProcessedEventArgs(StoredPushNotification storedPushNotification)
        {
            // The message is JSON with CustomerName and ProcessState. ProcessState is matched
            // case-insensitively, so "created" maps to Created, while any other value, such as
            // "Deleted", throws InvalidDataException out of the dispatch.
            JObject jsonMessage = JObject.Parse(storedPushNotification.Message);
            string customerName = jsonMessage["CustomerName"].Value<string>();
            string processState = jsonMessage["ProcessState"].Value<string>();
            CustomerModificationType customerModificationType;
            if (processState.Equals("Created", StringComparison.CurrentCultureIgnoreCase))
            {
                customerModificationType = CustomerModificationType.Created;
            }
            else if(processState.Equals("Updated", StringComparison.CurrentCultureIgnoreCase))
            {
                customerModificationType = CustomerModificationType.Updated;
            }
            else if (processState.Equals("Rejected", StringComparison.CurrentCultureIgnoreCase))
            {
                customerModificationType = CustomerModificationType.Rejected;
            }
            else 
            { 
                throw new InvalidDataException($"Invalid CustomerModificationType {processState}");
            }
            return new CustomerModificationProcessedEventArgs(customerName, customerModificationType);
        }
        private bool IsSynchronizedAnotherUser(IHttpResponseMessage response)
        {
            bool isSynchronizedAnotherUser = false;
            // Without the Authentication-Status header, or with an empty one, the result stays
            // false; the value comparison ignores case.
            string authenticationStatus = response.GetHeaderValue("Authentication-Status");
            if(!string.IsNullOrEmpty(authenticationStatus))
            {
                isSynchronizedAnotherUser = authenticationStatus.Equals("FullSynchronizationNeeded", StringComparison.InvariantCultureIgnoreCase);
            }
            return isSynchronizedAnotherUser;
        }
    }
}
