/*
 * Adapts an HttpsURLConnection to SignalR's IResponse by handing out its input stream, and
 * disposes that connection object when the response is disposed.
 */
using System;
using System.IO;
using Javax.Net.Ssl;
using Microsoft.AspNet.SignalR.Client.Http;

namespace AndroidPushNotificationService.SignalRHttpsConnection
{
    public class SecureHttpWebResponseWrapper : IResponse, IDisposable
    {
        private readonly HttpsURLConnection _connection;

        public SecureHttpWebResponseWrapper(HttpsURLConnection connection)
        {
            _connection = connection;
        }

        public Stream GetStream()
        {
            return _connection.InputStream;
        }
        
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the public Dispose passes true; with no finalizer, false can come only from a
            // subclass.
            if (disposing)
            {
                _connection.Dispose();
            }
        }
    }
}
