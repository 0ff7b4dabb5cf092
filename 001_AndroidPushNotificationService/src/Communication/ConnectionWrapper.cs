/*
 * Connects to the push notification hub over SignalR, authenticates that connection, and turns
 * each notification into a processed result handed to the owner's callbacks. ConnectAsync holds
 * the semaphore while it tears down any previous hub, builds and starts a new one with the
 * Notification handler, and posts the authentication request. After releasing the semaphore it
 * replays stored notifications. Live and replayed notifications both go through
 * ProcessStoredPushNotificationAsync, which acknowledges with an HTTP DELETE and then branches on
 * the notification type. HandleOnClosed clears IsConnected and raises ReconnectAndResendRequests
 * so the owner can call ReconnectAsync.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AndroidPushNotificationService.Monitorings;
using AndroidPushNotificationService.PushNotifications;
using AndroidPushNotificationService.SignalRHttpsConnection;
using DalleZo.AndroidServices.Core;
using DalleZo.AndroidServices.Core.Communication;
using DalleZo.AndroidServices.Core.IntermediateResults;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using RirIntermediateRecognitionDataRequest = DalleZo.Dir.Contract.RirIntermediateRecognitionDataRequest;
using RirIntermediateRecognitionDataResult = DalleZo.Dir.Contract.RirIntermediateRecognitionDataResult;
using DalleZo.PushNotifications.Contract;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;

namespace AndroidPushNotificationService.Communication
{
    /// <summary>
    /// Holds the hub connection to the push notification server. Each notification is stored,
    /// acknowledged, processed and broadcast; a closed connection asks for a reconnect through
    /// ReconnectAndResendRequests.
    /// </summary>
    internal class ConnectionWrapper : IDisposable
    {
        /// <summary>
        /// The proxy listens for server calls named NotificationMethodName on this hub.
        /// </summary>
        private const string HubName = "PushNotificationHub";
        private const string NotificationMethodName = "Notification";

        private readonly ConnectionInitSettings _connectionInitSettings;
        /// <summary>
        /// Arguments are the result text, the notification session id and an ActionTypeName value;
        /// each handled notification type calls it once.
        /// </summary>
        private readonly Action<string, Guid, string> _sendProcessedPushNotification;
        /// <summary>
        /// Receives true only when authentication was refused and the status header asked for full
        /// synchronization; otherwise it receives false.
        /// </summary>
        private readonly Action<bool> _sendIsSynchronizedAnotherUser;
        private readonly AndroidLogger _logger;
        private readonly PushNotificationServiceStore _pushNotificationServiceStore;
        /// <summary>
        /// Count of one: ConnectAsync and DisposeConnectionAsync take it, so neither can stop a hub
        /// the other is building. Dispose does not take it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Replaced on every connect and read by the authentication and intermediate-result
        /// requests.
        /// </summary>
        private UserSessionId _userSessionId;
        private HubConnection _hubConnection;

        internal ConnectionWrapper(UserSessionId userSessionId, ConnectionInitSettings connectionInitSettings,
            Action<string, Guid, string> sendProcessedPushNotification, Action<bool> sendIsSynchronizedAnotherUser, AndroidLogger logger)
        {
            _userSessionId = userSessionId;
            _connectionInitSettings = connectionInitSettings;
            _sendProcessedPushNotification = sendProcessedPushNotification;
            _sendIsSynchronizedAnotherUser = sendIsSynchronizedAnotherUser;
            _logger = logger;
            _pushNotificationServiceStore = new PushNotificationServiceStore(logger);
        }

        /// <summary>
        /// Raised only from HandleOnClosed; StopHubConnection unsubscribes first, so a deliberate
        /// stop or reconnect does not raise it.
        /// </summary>
        internal event EventHandler ReconnectAndResendRequests;

        /// <summary>
        /// True once the hub is started and the server accepted the authentication.
        /// </summary>
        internal bool IsConnected { get; private set; }

        /// <summary>
        /// Starts the hub, authenticates its connection id with the user session and then
        /// processes the notifications stored from earlier runs.
        /// </summary>
        internal async Task ConnectAsync(UserSessionId userSessionId, string deviceSerialNumber)
        {
            await _semaphore.WaitAsync();
            try
            {
                _userSessionId = userSessionId;
                // Stops and disposes the old hub before it is replaced; this also sets IsConnected
                // to false until authentication succeeds again.
                StopHubConnection();
                // Trimming the trailing slash gives the same hub URL whether or not the configured
                // base ends in '/'.
                _hubConnection = new HubConnection(string.Format(PushNotificationConstants.PushNotificationServiceHubUrlPattern, _connectionInitSettings.Url.TrimEnd('/')));
                // The SignalR client needs hub proxies created before Start, so the handler is
                // registered here.
                _hubConnection.CreateHubProxy(HubName).On<string>(NotificationMethodName, ProcessPushNotification);

                var httpClient = new SecureHttpClient();
                httpClient.AddCert(Certificate.GetInstance(_connectionInitSettings.Context, _connectionInitSettings.CertificateAlias, _logger).SslContext);
                httpClient.AddBasicHttpCredentials(_connectionInitSettings.BasicHttpCredentials);
                await _hubConnection.Start(new AutoTransport(httpClient));
                // Subscribed only after Start succeeds; if Start throws, no Closed handler is
                // attached, the finally block releases the semaphore, and IsConnected stays false.
                _hubConnection.Closed += HandleOnClosed;
                _logger.LogNotice("Hub connection started: " + _hubConnection.ConnectionId);

                // new Guid throws if the connection id is not in Guid form; like an authentication
                // failure, this propagates out of ConnectAsync.
                IsConnected = await AuthenticateAsync(new Guid(_hubConnection.ConnectionId), deviceSerialNumber);
                _logger.LogNotice("Authenticated: " + IsConnected);
            }
            finally
            {
                // Released before the replay, so stored notifications are processed outside the
                // lock.
                _semaphore.Release();
            }

            // Replay happens only after a successful authentication; otherwise stored
            // notifications stay stored until a later connect.
            if (IsConnected)
            {
                // Each stored notification is awaited in turn, so they are processed one at a time
                // in the order the store returns them.
                foreach (var storedPushNotification in _pushNotificationServiceStore.GetStoredPushNotifications())
                {
                    await ProcessStoredPushNotificationAsync(storedPushNotification);
                }
            }
        }

        internal Task ReconnectAsync(UserSessionId userSessionId, string deviceSerialNumber)
        {
            return ConnectAsync(userSessionId, deviceSerialNumber);
        }

        internal async Task DisposeConnectionAsync()
        {
            await _semaphore.WaitAsync();
            try
            {
                StopHubConnection();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Stops the hub directly without the semaphore, so it does not wait for a ConnectAsync in
        /// progress.
        /// </summary>
        public void Dispose()
        {
            StopHubConnection();
        }

        /// <summary>
        /// The broadcast text of a stored intermediate recognition result.
        /// </summary>
        internal static string GetIntermediateResultNotificationXml(Guid sessionId, string data)
        {
            // Builds an element named Constants.IntermediateResult with SessionId and Data
            // children; XElement escapes any markup in data.
            return new XElement(Constants.IntermediateResult,
                new XElement(Constants.SessionId, sessionId),
                new XElement(Constants.Data, data)).ToString();
        }

        private async Task<bool> AuthenticateAsync(Guid connectionId, string deviceSerialNumber)
        {
            var request = new PushNotificationAuthenticationRequest
            {
                UserSessionId = _userSessionId.GetValue(),
                ConnectionId = connectionId,
                DeviceSerialNumber = deviceSerialNumber
            };
            var serializer = new NetworkDataSerializer();
            using (var stream = new MemoryStream())
            using (var client = CreateNetworkClient())
            {
                serializer.Serialize(stream, request);
                stream.Position = 0;
                // The serialized request is posted as application/xml to the service URL built by
                // CreateServiceUrl.
                using (var response = await client.PostAsync(CreateServiceUrl(Definitions.AuthenticateToPushNotificationUri), new NetworkClientStreamContent(stream) { ContentType = "application/xml" }))
                {
                    // A non-success status throws before the body is read, and the exception
                    // leaves ConnectAsync.
                    response.EnsureSuccessStatusCode();
                    var authenticated = serializer.Deserialize<bool>(await response.AsStreamForReadAsync());
                    var authenticationStatus = response.GetHeaderValue(Definitions.AuthenticateStatusHeaderKey);
                    // Example: authenticated is false and the header matches the
                    // full-synchronization status in any letter case, so the callback gets true;
                    // any authenticated result gives false.
                    _sendIsSynchronizedAnotherUser(!authenticated && string.Equals(authenticationStatus, Definitions.AuthenticateStatusFullSynchronizationNeeded, StringComparison.InvariantCultureIgnoreCase));
                    return authenticated;
                }
            }
        }

        /// <summary>
        /// Runs as the hub's Action&lt;string&gt; handler, so no caller awaits it; every failure is
        /// caught and logged here instead.
        /// </summary>
        private async void ProcessPushNotification(string message)
        {
            try
            {
                // The store decides whether to save the message; processing continues with the
                // record it returns.
                var storedPushNotification = _pushNotificationServiceStore.SavePushNotificationIfNeeded(PushNotification.Deserialize(message));
                await ProcessStoredPushNotificationAsync(storedPushNotification);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Push notification processing failed: " + ex);
            }
        }

        /// <summary>
        /// Acknowledges first; only an acknowledged notification is processed, broadcast and then
        /// removed. One that cannot be processed yet stays stored for the next connect.
        /// </summary>
        private async Task ProcessStoredPushNotificationAsync(StoredPushNotification storedPushNotification)
        {
            // Runs for live and replayed notifications alike; only a Created record sends the
            // DELETE.
            await TryAcknowledgeAsync(storedPushNotification);
            _logger.LogNotice($"Push notification session Id:{storedPushNotification.SessionId} type:{storedPushNotification.Type}");
            // A record whose acknowledgement failed stays Created and stored, so the next connect
            // retries it.
            if (storedPushNotification.Status != StoredPushNotificationStatus.Acknowledged)
            {
                return;
            }

            // Types not listed here are left in the store as Acknowledged.
            switch (storedPushNotification.Type)
            {
                case PushNotificationType.DigitalImageRecognition:
                    var monitoringResponse = new MonitoringXmlParser(_userSessionId, _connectionInitSettings, _logger)
                        .GetMonitoringResponseXml(storedPushNotification.Message, storedPushNotification.SessionId);
                    // A non-null Item2 leaves the notification stored as Acknowledged, so a later
                    // connect parses it again without acknowledging it a second time.
                    if (monitoringResponse.Item2 == null)
                    {
                        _sendProcessedPushNotification(monitoringResponse.Item1, storedPushNotification.SessionId, ActionTypeName.MonitoringProcessed);
                        _pushNotificationServiceStore.RemovePushNotification(storedPushNotification);
                    }
                    break;
                case PushNotificationType.CustomerCreation:
                    // Removed before the callback runs, so if the callback throws the notification
                    // is already gone.
                    _pushNotificationServiceStore.RemovePushNotification(storedPushNotification);
                    _sendProcessedPushNotification(storedPushNotification.Message, storedPushNotification.SessionId, ActionTypeName.CustomerRequestProcessed);
                    break;
                case PushNotificationType.DigitalImageRecognitionIntermediateResultsForMobileStitching:
                    // If the fetch or save throws, nothing is removed, and the acknowledged record
                    // is processed again on the next connect.
                    var intermediateResults = await GetIntermediateRecognitionResultsAsync(storedPushNotification.SessionId);
                    new IntermediateResultStore(_logger).SaveIntermediateResult(intermediateResults, storedPushNotification.SessionId);
                    _pushNotificationServiceStore.RemovePushNotification(storedPushNotification);
                    _sendProcessedPushNotification(GetIntermediateResultNotificationXml(storedPushNotification.SessionId, intermediateResults),
                        storedPushNotification.SessionId, ActionTypeName.DirIntermediateResultAvailable);
                    break;
            }
        }

        /// <summary>
        /// A failed DELETE is only logged; the notification then stays Created.
        /// </summary>
        private async Task TryAcknowledgeAsync(StoredPushNotification storedPushNotification)
        {
            if (storedPushNotification.Status == StoredPushNotificationStatus.Created)
            {
                try
                {
                    using (var client = CreateNetworkClient())
                    using (var response = await client.DeleteAsync(CreateServiceUrl(Definitions.AcknowledgePushNotificationUri + storedPushNotification.SessionId)))
                    {
                        response.EnsureSuccessStatusCode();
                    }

                    // The status changes only after a success response, so any failure leaves the
                    // record Created.
                    _pushNotificationServiceStore.ChangePushNotificationStatusToAcknowledged(storedPushNotification);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Acknowledge failed: " + ex.Message);
                }
            }
        }

        private async Task<string> GetIntermediateRecognitionResultsAsync(Guid sessionId)
        {
            var request = new RirIntermediateRecognitionDataRequest { SessionId = sessionId, UserSessionId = _userSessionId.GetValue() };
            var serializer = new NetworkDataSerializer();
            using (var stream = new MemoryStream())
            using (var client = CreateNetworkClient())
            {
                serializer.Serialize(stream, request);
                stream.Position = 0;
                // Uses the Rallato service URL pattern instead of CreateServiceUrl, and posts
                // text/xml.
                var url = string.Format(PushNotificationConstants.RallatoServiceUrlPattern, _connectionInitSettings.Url.TrimEnd('/'), DalleZo.Dir.Contract.Definitions.GetIntermediateRecognitionResultsUri);
                using (var response = await client.PostAsync(url, new NetworkClientStreamContent(stream) { ContentType = "text/xml" }))
                {
                    response.EnsureSuccessStatusCode();
                    return serializer.Deserialize<RirIntermediateRecognitionDataResult>(await response.AsStreamForReadAsync()).IntermediateRecognitionResults;
                }
            }
        }

        private void HandleOnClosed()
        {
            IsConnected = false;
            ReconnectAndResendRequests?.Invoke(this, EventArgs.Empty);
        }

        private void StopHubConnection()
        {
            // The null check makes repeated calls harmless, for example Dispose after
            // DisposeConnectionAsync.
            if (_hubConnection != null)
            {
                _hubConnection.Closed -= HandleOnClosed;
                _hubConnection.Stop();
                _hubConnection.Dispose();
                _hubConnection = null;
            }

            // Cleared even when no hub existed.
            IsConnected = false;
        }

        private INetworkClient CreateNetworkClient()
        {
            ClientCertificate clientCertificate = null;
            if (!string.IsNullOrEmpty(_connectionInitSettings.CertificateAlias))
            {
                // .Result blocks the calling thread until the certificate is created.
                clientCertificate = new AndroidClientCertificateFactory(_connectionInitSettings.Context).CreateAsync(_connectionInitSettings.CertificateAlias).Result;
            }

            // clientCertificate stays null when no alias is configured; the factory still receives
            // the basic credentials.
            return new AndroidNetworkClientFactory().Create(clientCertificate, _connectionInitSettings.BasicHttpCredentials);
        }

        private string CreateServiceUrl(string method)
        {
            // Example: a base ending in '/' and a method starting with '/' are both trimmed, so
            // the pattern never receives a doubled slash.
            return string.Format(PushNotificationConstants.PushNotificationServiceUrlPattern, _connectionInitSettings.Url.TrimEnd('/'), method.TrimStart('/'));
        }
    }
}
