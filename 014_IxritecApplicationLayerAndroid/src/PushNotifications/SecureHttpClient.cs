/*
 * Sends SignalR's GET and POST calls through Android's HttpsURLConnection, each on a thread-pool
 * task. A call opens a connection, lets SignalR fill the request wrapper, and copies its headers
 * and the cookies of the connection set by Initialize. It then writes any form body and returns a
 * response wrapper for a 2xx status, or throws a WebException otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Java.Net;
using Javax.Net.Ssl;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;

namespace Ixritec.ApplicationLayer.Android.PushNotifications
{
    /// <summary>
    /// SignalR HTTP client over HttpsURLConnection, with the request and response wrappers of this
    /// folder.
    /// </summary>
    internal class SecureHttpClient : IHttpClient
    {
        /// <summary>
        /// Null until Initialize runs; while it is null, no Cookie header is sent.
        /// </summary>
        private IConnection _connection;

        public void Initialize(IConnection connection)
        {
            _connection = connection;
        }

        public Task<IResponse> Get(string url, Action<IRequest> prepareRequest, bool isLongRunning)
        {
            return SendAsync(url, "GET", prepareRequest, null);
        }

        public Task<IResponse> Post(string url, Action<IRequest> prepareRequest, IDictionary<string, string> postData, bool isLongRunning)
        {
            return SendAsync(url, "POST", prepareRequest, postData);
        }

        private Task<IResponse> SendAsync(string url, string method, Action<IRequest> prepareRequest, IDictionary<string, string> postData)
        {
            // The Java calls block, so the whole exchange runs off the caller's thread, and any
            // exception faults the returned task.
            return Task.Run<IResponse>(() =>
            {
                var connection = (HttpsURLConnection)new URL(url).OpenConnection();
                connection.RequestMethod = method;
                connection.HostnameVerifier = new TrustAllHosts();

                var request = new SecureHttpWebRequestWrapper(connection);
                prepareRequest(request);

                // Headers are copied before the body is written and before Connect, because
                // HttpsURLConnection rejects request properties once the connection is open.
                if (request.UserAgent != null)
                {
                    connection.SetRequestProperty("User-Agent", request.UserAgent);
                }

                if (request.Accept != null)
                {
                    connection.SetRequestProperty("Accept", request.Accept);
                }

                if (_connection?.CookieContainer != null)
                {
                    var cookieHeader = _connection.CookieContainer.GetCookieHeader(new Uri(url));
                    if (!string.IsNullOrEmpty(cookieHeader))
                    {
                        connection.SetRequestProperty("Cookie", cookieHeader);
                    }
                }

                if (postData != null)
                {
                    // Each pair is URL-encoded and the pairs are joined with '&', e.g. {a: "x y",
                    // b: "1"} becomes a=x+y&b=1.
                    var body = Encoding.UTF8.GetBytes(string.Join("&", postData.Select(x => WebUtility.UrlEncode(x.Key) + "=" + WebUtility.UrlEncode(x.Value))));
                    connection.DoOutput = true;
                    connection.SetRequestProperty("Content-Type", "application/x-www-form-urlencoded");
                    using (var stream = connection.OutputStream)
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                connection.Connect();

                var statusCode = (int)connection.ResponseCode;
                // Any status outside 200 to 299, such as 404, closes the connection and ends the
                // task with a ProtocolError WebException.
                if (statusCode < 200 || statusCode > 299)
                {
                    connection.Disconnect();
                    throw new WebException($"The push notification hub answered {statusCode} {connection.ResponseMessage}.", WebExceptionStatus.ProtocolError);
                }

                // The open connection goes to the response wrapper instead of being closed here.
                return new SecureHttpWebResponseWrapper(connection);
            });
        }
    }
}
