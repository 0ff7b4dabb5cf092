/*
 * A hostname verifier that passes each check to HttpsURLConnection's default verifier. It derives
 * from Java.Lang.Object so it can implement the Java interface.
 */
using Java.Lang;
using Javax.Net.Ssl;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
    class TrustAllHosts : Object, IHostnameVerifier
    {
        public bool Verify(string hostname, ISSLSession session)
        {
            return HttpsURLConnection.DefaultHostnameVerifier.Verify(hostname, session);
        }
    }
}
