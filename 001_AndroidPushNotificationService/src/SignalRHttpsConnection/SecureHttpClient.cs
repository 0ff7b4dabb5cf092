/*
 * Provides SignalR's client HTTP transport over Android HTTPS connections opened by
 * SecureHttpHelper. Initialize must receive the SignalR connection before any Get or Post, because
 * every request copies that connection's cookies and credentials. AddCert and
 * AddBasicHttpCredentials store values that are applied to all later requests. In each request
 * SignalR's own preparation runs first and this client's settings follow, and the raw connection
 * is returned wrapped as an IResponse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Javax.Net.Ssl;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace AndroidPushNotificationService.SignalRHttpsConnection
{
    public class SecureHttpClient : IHttpClient
    {
        private readonly string _shortRunningGroup;
        private readonly string _longRunningGroup;
        private IConnection? _connection;
        private SSLContext? _sslContext;
        private ServerCredential? _basicHttpCredentials;

        public SecureHttpClient()
        {
            // One GUID per client keeps its group names apart from those of every other instance.
            string guid = Guid.NewGuid().ToString();

            _shortRunningGroup = "SignalR-short-running-" + guid;
            _longRunningGroup = "SignalR-long-running-" + guid;
        }

        public void Disconnect()
        {
            _connection?.Disconnect();
        }

        public void Initialize(IConnection connection)
        {
            _connection = connection;
        }

        public async Task<IResponse> Get(string url, Action<IRequest> prepareRequest, bool isLongRunning)
        {
            var response = await SecureHttpHelper.GetAsync(url, requestConnection =>
            {
                // Long-running requests are tagged with a different group name from short ones, so
                // the two kinds carry separate ConnectionGroupName values.
                requestConnection.SetRequestProperty("ConnectionGroupName",
                    isLongRunning ? _longRunningGroup : _shortRunningGroup);

                var webRequest = new SecureHttpWebRequestWrapper(requestConnection);
                prepareRequest(webRequest);
                // Runs after SignalR's prepareRequest, so certificates, basic credentials, cookies
                // and credentials are applied after anything SignalR set.
                PrepareClientRequest(webRequest);
            });

            return new SecureHttpWebResponseWrapper(response);
        }

        public async Task<IResponse> Post(string url, Action<IRequest> prepareRequest,
            IDictionary<string, string> postData, bool isLongRunning)
        {
            var response = await SecureHttpHelper.PostAsync(url, requestConnection =>
            {
                requestConnection.SetRequestProperty("ConnectionGroupName",
                    isLongRunning ? _longRunningGroup : _shortRunningGroup);

                var webRequest = new SecureHttpWebRequestWrapper(requestConnection);
                prepareRequest(webRequest);
                PrepareClientRequest(webRequest);
            }, postData);

            return new SecureHttpWebResponseWrapper(response);
        }

        /// <summary>
        /// The stored value, null included, replaces any earlier one and is applied to every
        /// request made afterwards.
        /// </summary>
        public void AddBasicHttpCredentials(ServerCredential? basicHttpCredentials)
        {
            _basicHttpCredentials = basicHttpCredentials;
        }

        public void AddCert(SSLContext sslContext)
        {
            _sslContext = sslContext;
        }

        private void PrepareClientRequest(SecureHttpWebRequestWrapper req)
        {
            req.AddClientCerts(_sslContext);
            req.AddBasicHttpCredentials(_basicHttpCredentials);

            // _connection is read here without a null check, so Initialize has to have run before
            // the first Get or Post.
            if (_connection.CookieContainer != null)
            {
                req.CookieContainer = _connection.CookieContainer;
            }

            if (_connection.Credentials != null)
            {
                req.Credentials = _connection.Credentials;
            }
        }
    }
}
