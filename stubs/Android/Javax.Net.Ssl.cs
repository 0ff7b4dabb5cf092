// Stand-in for Javax.Net.Ssl: the TLS settings (client certificate, trusted certificates) that HttpsURLConnection hands on to HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Java.Security;

namespace Javax.Net.Ssl
{
    public interface IKeyManager
    {
    }

    public interface ITrustManager
    {
    }

    public interface ISSLSession
    {
        string PeerHost { get; }
    }

    public interface IHostnameVerifier
    {
        bool Verify(string hostname, ISSLSession session);
    }

    /// <summary>
    /// Holds the client certificates (with keys) of a key store.
    /// </summary>
    public class X509KeyManager : Java.Lang.Object, IKeyManager
    {
        internal X509KeyManager(IEnumerable<X509Certificate2> certificates)
        {
            Certificates = certificates.ToList();
        }

        internal List<X509Certificate2> Certificates { get; private set; }
    }

    /// <summary>
    /// Trusts server chains that end in one of its certificates; with none, the system's trust.
    /// </summary>
    public class X509TrustManager : Java.Lang.Object, ITrustManager
    {
        internal X509TrustManager(IEnumerable<X509Certificate2> trustedCertificates)
        {
            TrustedCertificates = trustedCertificates?.ToList();
        }

        internal List<X509Certificate2> TrustedCertificates { get; private set; }
    }

    /// <summary>
    /// The password and algorithm are ignored. Before Init, GetKeyManagers returns an empty array,
    /// where Java throws IllegalStateException.
    /// </summary>
    public class KeyManagerFactory : Java.Lang.Object
    {
        private IKeyManager[] _keyManagers = new IKeyManager[0];

        public static string DefaultAlgorithm
        {
            get { return "X509"; }
        }

        public static KeyManagerFactory GetInstance(string algorithm)
        {
            return new KeyManagerFactory();
        }

        public void Init(KeyStore keyStore, char[] password)
        {
            var certificates = new List<X509Certificate2>();
            if (keyStore != null)
            {
                foreach (var entry in keyStore.KeyEntries)
                {
                    var privateKey = entry.Value as PrivateKey;
                    if (privateKey != null)
                    {
                        certificates.Add(privateKey.CertificateWithKey);
                    }
                }
            }

            _keyManagers = new IKeyManager[] { new X509KeyManager(certificates) };
        }

        public IKeyManager[] GetKeyManagers()
        {
            return _keyManagers;
        }
    }

    public class TrustManagerFactory : Java.Lang.Object
    {
        /// <summary>
        /// Before Init, this yields one manager with system trust, whereas Java's getTrustManagers
        /// throws IllegalStateException.
        /// </summary>
        private ITrustManager[] _trustManagers = new ITrustManager[] { new X509TrustManager(null) };

        public static string DefaultAlgorithm
        {
            get { return "PKIX"; }
        }

        public static TrustManagerFactory GetInstance(string algorithm)
        {
            return new TrustManagerFactory();
        }

        /// <summary>
        /// A null key store means the system's trusted roots.
        /// </summary>
        public void Init(KeyStore keyStore)
        {
            List<X509Certificate2> trusted = keyStore?.Chains.SelectMany(x => x).Select(x => x.NativeCertificate).ToList();
            _trustManagers = new ITrustManager[] { new X509TrustManager(trusted) };
        }

        public ITrustManager[] GetTrustManagers()
        {
            return _trustManagers;
        }
    }

    public class SSLSocketFactory : Java.Lang.Object
    {
        internal SSLSocketFactory(SSLContext context)
        {
            Context = context;
        }

        internal SSLContext Context { get; private set; }
    }

    public class SSLContext : Java.Lang.Object
    {
        private SSLContext(string protocol)
        {
            Protocol = protocol;
        }

        public string Protocol { get; private set; }

        internal IKeyManager[] KeyManagers { get; private set; }

        internal ITrustManager[] TrustManagers { get; private set; }

        public SSLSocketFactory SocketFactory
        {
            get { return new SSLSocketFactory(this); }
        }

        /// <summary>
        /// Any protocol name is accepted, where Java throws NoSuchAlgorithmException for an unknown
        /// one.
        /// </summary>
        public static SSLContext GetInstance(string protocol)
        {
            return new SSLContext(protocol);
        }

        /// <summary>
        /// The SecureRandom argument is ignored.
        /// </summary>
        public void Init(IKeyManager[] keyManagers, ITrustManager[] trustManagers, SecureRandom random)
        {
            KeyManagers = keyManagers;
            TrustManagers = trustManagers;
        }

        internal IEnumerable<X509Certificate2> ClientCertificates
        {
            get
            {
                return (KeyManagers ?? new IKeyManager[0]).OfType<X509KeyManager>().SelectMany(x => x.Certificates);
            }
        }

        /// <summary>
        /// Null when the system's trust applies.
        /// </summary>
        internal List<X509Certificate2> TrustedCertificates
        {
            get
            {
                var managers = (TrustManagers ?? new ITrustManager[0]).OfType<X509TrustManager>().Where(x => x.TrustedCertificates != null).ToList();
                return managers.Count == 0 ? null : managers.SelectMany(x => x.TrustedCertificates).ToList();
            }
        }
    }

    /// <summary>
    /// The platform check: HttpClient already matched the host name against the server
    /// certificate, so the session's host must be the one asked for.
    /// </summary>
    internal class DefaultHostnameVerifierImpl : Java.Lang.Object, IHostnameVerifier
    {
        public bool Verify(string hostname, ISSLSession session)
        {
            return session != null && string.Equals(hostname, session.PeerHost, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class HttpsURLConnection : Java.Net.HttpURLConnection
    {
        public HttpsURLConnection(Uri uri)
            : base(uri)
        {
            HostnameVerifier = DefaultHostnameVerifier;
        }

        public static IHostnameVerifier DefaultHostnameVerifier { get; set; } = new DefaultHostnameVerifierImpl();

        public SSLSocketFactory SSLSocketFactory { get; set; }

        /// <summary>
        /// Stored but never consulted by ApplyTls, whereas Java calls the verifier after the
        /// handshake and fails the connection when it returns false.
        /// </summary>
        public IHostnameVerifier HostnameVerifier { get; set; }

        internal override void ApplyTls(System.Net.Http.SocketsHttpHandler handler)
        {
            if (SSLSocketFactory == null)
            {
                return;
            }

            SSLContext context = SSLSocketFactory.Context;
            var clientCertificates = new X509CertificateCollection();
            foreach (X509Certificate2 certificate in context.ClientCertificates)
            {
                clientCertificates.Add(certificate);
            }

            handler.SslOptions.ClientCertificates = clientCertificates;

            List<X509Certificate2> trusted = context.TrustedCertificates;
            if (trusted != null)
            {
                handler.SslOptions.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) =>
                {
                    if (errors == System.Net.Security.SslPolicyErrors.None)
                    {
                        return true;
                    }

                    if ((errors & ~System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0 || chain == null)
                    {
                        return false;
                    }

                    return chain.ChainElements.Cast<X509ChainElement>().Any(x => trusted.Any(t => t.Thumbprint == x.Certificate.Thumbprint));
                };
            }
        }
    }
}
