/*
 * Wraps a SignalR client hub connection that receives push notifications.
 * SetProcessPushNotification stores the handler. CreateHub builds the connection for a URL and
 * binds that handler to the "Notification" message of the "PushNotificationHub" proxy. Start then
 * opens the connection through an automatically chosen transport that uses the given HTTP client.
 * Between a completed Start and Stop, the connection's Closed, Error and Reconnected events are
 * raised again as this class's own events, with this object as sender. Calls must come in the
 * order set handler, create, start, and Start and Stop both need CreateHub to have run.
 */
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Transports;
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.PushNotifications
{
    internal class HubPushNotificationConnection : IHubConnection
    {
        private bool _isStarted;
        private HubConnection _hubConnection;
        private Action<string> _onData;

        public void SetProcessPushNotification(Action<string> onData)
        {
            _onData = onData;
        }

        public void CreateHub(string url)
        {
            Url = url;
            _hubConnection = new HubConnection(Url);

            // The handler is read here once, so calling SetProcessPushNotification after CreateHub
            // does not change what this proxy invokes.
            _hubConnection.CreateHubProxy("PushNotificationHub").On("Notification", _onData);
        }

        public async Task Start(IHttpClient httpClient)
        {
            IClientTransport transport = new AutoTransport(httpClient);

            await _hubConnection.Start(transport);

            // Handlers are attached only after the start has completed, so events raised while
            // connecting are not passed on.
            _hubConnection.Closed += HubConnectionOnClosed;
            _hubConnection.Error += HubConnectionOnError;
            _hubConnection.Reconnected += HubConnectionOnReconnected;
            _isStarted = true;
        }

        public void Stop()
        {
            // Handlers are detached before stopping, so the close that Stop itself causes is not
            // raised again as Closed.
            _hubConnection.Closed -= HubConnectionOnClosed;
            _hubConnection.Error -= HubConnectionOnError;
            _hubConnection.Reconnected -= HubConnectionOnReconnected;
            _hubConnection.Stop();
            _hubConnection.Dispose();
            _isStarted = false;
        }

        public event EventHandler Closed;
        public event EventHandler<Exception> Error;
        public event EventHandler Reconnected;

        public bool IsStarted
        {
            get { return _isStarted; }
        }

        public string Url { get; private set; }

        public Guid? ConnectionId
        {
            // Null only before CreateHub; Guid.Parse throws if the connection's ID is not a GUID
            // string.
            get { return _hubConnection == null ? null : (Guid?)Guid.Parse(_hubConnection.ConnectionId); }
        }

        private void HubConnectionOnReconnected()
        {
            Reconnected?.Invoke(this, EventArgs.Empty);
        }

        private void HubConnectionOnError(Exception exception)
        {
            Error?.Invoke(this, exception);
        }

        private void HubConnectionOnClosed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
