using Java.Lang;
using Javax.Net.Ssl;

namespace Ixritec.ApplicationLayer.Android.PushNotifications
{
    /// <summary>
    /// This class implements IHostnameVerifier <see cref="IHostnameVerifier"/> interface.
    /// This class verifies host names with the platform's default host name verifier.
    /// </summary>
    internal class TrustAllHosts : Object, IHostnameVerifier
    {
        /// <summary>
        /// Captured once when the type initializes, so a default verifier set later is not used.
        /// </summary>
        private static readonly IHostnameVerifier PlatformHostnameVerifier = HttpsURLConnection.DefaultHostnameVerifier;

        #region Implementation of IHostnameVerifier

        public bool Verify(string hostname, ISSLSession session)
        {
            // Rejects every host when there is no default verifier.
            return PlatformHostnameVerifier != null && PlatformHostnameVerifier.Verify(hostname, session);
        }

        #endregion
    }
}
