using System;
using System.Collections.Generic;
using System.Net;
using Android.Util;
using Java.IO;
using Microsoft.AspNet.SignalR.Client.Http;

using Javax.Net.Ssl;

namespace Ixritec.ApplicationLayer.Android.PushNotifications
{
    /// <summary>
    /// This class represents impelementation of IRequest<see cref="IRequest"/> interface.
    /// This class represents Wrapper class is in charge of making network calls for signalR client.
    /// </summary>
    class SecureHttpWebRequestWrapper : IRequest
    {
        private readonly HttpsURLConnection _connection;
        private readonly IDictionary<string, Action<HttpsURLConnection, string>> _restrictedHeadersSet;

        public SecureHttpWebRequestWrapper(HttpsURLConnection connection)
        {
            _restrictedHeadersSet = new Dictionary<string, Action<HttpsURLConnection, string>>()
            {
                { HttpRequestHeader.Accept.ToString(), (request, value) => request.SetRequestProperty("Accept", value) },
                { HttpRequestHeader.ContentType.ToString(), (request, value) => request.SetRequestProperty("Content-Type", value) },
                { HttpRequestHeader.ContentLength.ToString(), (request, value) => request.SetRequestProperty("Content-Length", value) },
                { HttpRequestHeader.UserAgent.ToString(), (request, value) => request.SetRequestProperty("User-Agent", value) },
                { HttpRequestHeader.Connection.ToString(), (request, value) => request.SetRequestProperty("Connection", value) },
                { HttpRequestHeader.Date.ToString(), (request, value) => request.SetRequestProperty("Date", value) },
                { HttpRequestHeader.Expect.ToString(), (request, value) => request.SetRequestProperty("Expect", value) },
                { HttpRequestHeader.Host.ToString(), (request, value) => request.SetRequestProperty("Host", value) },
                { HttpRequestHeader.IfModifiedSince.ToString(), (request, value) => request.SetRequestProperty("If-Modified-Since", value) },
                { HttpRequestHeader.Referer.ToString(), (request, value) => request.SetRequestProperty("Referer", value) },
                { HttpRequestHeader.TransferEncoding.ToString(), (request, value) => request.SetRequestProperty("Transfer-Encoding", value) }
            };
            _connection = connection;
        }

        #region Implementation of IRequest

        /// <summary>
        /// Gets or sets UserAgent <see cref="IRequest"/> 
        /// The value representing as User Agent.
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Gets or sets X509 certificate authentication <see cref="IRequest"/> 
        /// The value representing as X509 certificates.
        /// </summary>
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Gets or sets CookieContainer <see cref="IRequest"/> 
        /// Used to manage Cookie values when making network calls.
        /// </summary>
        public CookieContainer CookieContainer { get; set; }

        /// <summary>
        /// Gets or sets content types supported <see cref="IRequest"/>  
        /// The value representing as Accept types.
        /// </summary>
        public string Accept { get; set; }

        /// <summary>
        /// Gets or sets value for Proxy settings <see cref="IRequest"/> 
        /// The value representing as Proxy settings.
        /// </summary>
        public IWebProxy Proxy { get; set;}

        /// <summary>
        /// Used to close network stream if timeout occurs.
        /// </summary>
        public void Abort()
        {
            // Doesn't work on ObjC.HttpWebRequest.
        }

        /// <summary>
        /// Set all the essential headers required for making network calls.
        /// </summary>
        /// <param name="headers">Parameter that contains List of values as IDictionary</param>
        public void SetRequestHeaders(IDictionary<string, string> headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            foreach (var header in headers)
            {
                if (!_restrictedHeadersSet.Keys.Contains(header.Key))
                {
                    _connection.SetRequestProperty(header.Key, header.Value);
                }
                else
                {
                    if (_restrictedHeadersSet.TryGetValue(header.Key, out var headerValue))
                    {
                        headerValue.Invoke(_connection, header.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Method for adding Content Certificates for the HTTP Client 
        /// This method will work only with Upper versions of Nougat. 
        /// Please refer this Uri https://developer.android.com/training/articles/security-config
        /// </summary>
        /// <param name="sslContext">SSL context holding the certificate chain</param>
        public void AddClientCerts(SSLContext sslContext)
        {
            if (sslContext == null)
            {
                throw new ArgumentNullException("certificates");
            }

            _connection.SSLSocketFactory = sslContext.SocketFactory;
        }

        /// <summary>
        /// Adding Authorization header for HTTP Clients
        /// </summary>
        /// <param name="httpUserName">Http user name value</param>
        /// <param name="httpPassword">password value</param>
        public void AddBasicHttpCredentials(string httpUserName, string httpPassword)
        {
            if (!string.IsNullOrEmpty(httpUserName) || !string.IsNullOrEmpty(httpPassword))
            {
                var authHeaderValue = "Basic " + Base64.EncodeToString(System.Text.Encoding.UTF8.GetBytes(httpUserName + ":" + httpPassword), Base64Flags.NoWrap);

                _connection.SetRequestProperty("Authorization", authHeaderValue);
            }
        }
        #endregion
    }
}
