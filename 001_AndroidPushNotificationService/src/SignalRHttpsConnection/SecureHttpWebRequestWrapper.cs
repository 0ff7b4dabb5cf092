/*
 * Adapts one HTTPS connection to the SignalR client's IRequest: headers, the TLS socket factory
 * and a Basic Authorization header are written onto the connection, and Abort disconnects it. All
 * of these need to be set before the connection sends.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.Util;
using Javax.Net.Ssl;
using Microsoft.AspNet.SignalR.Client.Http;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace AndroidPushNotificationService.SignalRHttpsConnection
{
    /// <summary>
    /// IRequest of the SignalR client over one HTTPS connection: headers, client certificate and
    /// basic credentials are set on the connection before it is sent.
    /// </summary>
    public class SecureHttpWebRequestWrapper : IRequest
    {
        private readonly HttpsURLConnection _connection;

        public SecureHttpWebRequestWrapper(HttpsURLConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// UserAgent, Accept, Credentials and CookieContainer are only stored; nothing here applies
        /// them to the connection.
        /// </summary>
        public string UserAgent { get; set; }

        public string Accept { get; set; }

        public ICredentials Credentials { get; set; }

        public CookieContainer CookieContainer { get; set; }

        public void Abort()
        {
            _connection.Disconnect();
        }

        public void SetRequestHeaders(IDictionary<string, string> headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            foreach (var header in headers)
            {
                // SetRequestProperty replaces any earlier value for the same header name.
                _connection.SetRequestProperty(header.Key, header.Value);
            }
        }

        public void AddClientCerts(SSLContext sslContext)
        {
            if (sslContext == null)
            {
                throw new ArgumentNullException(nameof(sslContext));
            }

            // Replaces the connection's socket factory with the one from the given SSL context.
            _connection.SSLSocketFactory = sslContext.SocketFactory;
        }

        public void AddBasicHttpCredentials(ServerCredential? basicHttpCredentials)
        {
            // The header is added only when at least one of user name and password is non-empty.
            if (basicHttpCredentials != null && (!string.IsNullOrEmpty(basicHttpCredentials.UserName) || !string.IsNullOrEmpty(basicHttpCredentials.Password)))
            {
                // NoWrap keeps the Base64 text on one line, as a header value requires; the
                // encoded text is "user:password" in UTF-8.
                var authHeaderValue = "Basic " + Base64.EncodeToString(System.Text.Encoding.UTF8.GetBytes(basicHttpCredentials.UserName + ":" + basicHttpCredentials.Password), Base64Flags.NoWrap);
                _connection.SetRequestProperty("Authorization", authHeaderValue);
            }
        }
    }
}
