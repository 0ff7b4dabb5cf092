using System;
using Javax.Net.Ssl;
using System.IO;
using Microsoft.AspNet.SignalR.Client.Http;

namespace Ixritec.ApplicationLayer.Android.PushNotifications
{
    /// <summary>
    /// This class represents impelementation of IResponse<see cref="IResponse"/> interface.
    /// This class represents Wrapper class which is in charge of receiving responses of 
    /// network call for signalR client.
    /// </summary>
    internal class SecureHttpWebResponseWrapper : IResponse
    {
        private readonly HttpsURLConnection _connection;

        public SecureHttpWebResponseWrapper(HttpsURLConnection connection)
        {
            _connection = connection;
        }

        #region Implementation of IResponse


        /// <summary>
        /// Gets HTTP Response Stream
        /// </summary>
        /// <returns>The response stream</returns>
        public Stream GetStream()
        {
            // The stream comes straight from the connection. This class keeps no buffer of its
            // own.
            return _connection.InputStream;
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Dispose implementation as per IDisposable documentation https://msdn.microsoft.com/en-us/library/b1yfkh5e%28v=vs.110%29.aspx
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The wrapper owns the connection. Dispose(true) disposes it, while a subclass calling
        /// Dispose(false) leaves it open. There is no finalizer here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _connection.Dispose();
            }
        }

        #endregion
    }
}
