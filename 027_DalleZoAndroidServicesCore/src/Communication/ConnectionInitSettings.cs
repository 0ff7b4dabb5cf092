/*
 * Bundles an Android context, a URL, a certificate alias and HTTP basic credentials into one
 * object for setting up a connection. All four values are assigned in the constructor, and the
 * private setters keep callers from changing them.
 */
using Android.Content;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace DalleZo.AndroidServices.Core.Communication
{
    public class ConnectionInitSettings
    {
        public ConnectionInitSettings(
            Context context,
            string url,
            string certificateAlias,
            ServerCredential basicHttpCredentials)
        {
            Context = context;
            Url = url;
            CertificateAlias = certificateAlias;
            BasicHttpCredentials = basicHttpCredentials;
        }

        public Context Context { get; private set; }
        public string Url { get; private set; }
        public string CertificateAlias { get; private set; }
        public ServerCredential BasicHttpCredentials { get; private set; }
    }
}
