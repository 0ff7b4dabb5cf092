using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Java.Net;
using Javax.Net.Ssl;

namespace AndroidPushNotificationService.SignalRHttpsConnection
{
    /// <summary>
    /// Opens the HTTPS connections of the SignalR client; the caller prepares each request before
    /// it is sent and reads the response from the returned connection.
    /// </summary>
    internal static class SecureHttpHelper
    {
        internal static Task<HttpsURLConnection> GetAsync(string url, Action<HttpsURLConnection> prepareRequest)
        {
            return Task.Run(() =>
            {
                var connection = (HttpsURLConnection)new URL(url).OpenConnection();
                connection.RequestMethod = "GET";
                prepareRequest(connection);
                connection.Connect();
                return connection;
            });
        }

        /// <summary>
        /// The post data is sent form-url-encoded, as the SignalR server reads it.
        /// </summary>
        internal static Task<HttpsURLConnection> PostAsync(string url, Action<HttpsURLConnection> prepareRequest, IDictionary<string, string> postData)
        {
            return Task.Run(() =>
            {
                var connection = (HttpsURLConnection)new URL(url).OpenConnection();
                connection.RequestMethod = "POST";
                connection.DoOutput = true;
                prepareRequest(connection);
                if (postData != null)
                {
                    var body = Encoding.UTF8.GetBytes(string.Join("&", postData.Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value ?? string.Empty))));
                    connection.SetRequestProperty("Content-Type", "application/x-www-form-urlencoded; charset=UTF-8");
                    connection.SetFixedLengthStreamingMode(body.Length);
                    connection.OutputStream.Write(body, 0, body.Length);
                }

                connection.Connect();
                return connection;
            });
        }
    }
}
