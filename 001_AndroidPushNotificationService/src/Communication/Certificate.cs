/*
 * Builds and caches one TLS context for outgoing connections, optionally carrying a client
 * certificate looked up by alias. GetInstance creates a single shared instance whose constructor
 * fetches the certificate once. The first read of SslContext then builds the context, with a key
 * store holding that certificate when one was found and without client keys otherwise. Trust
 * always comes from the platform's default trust store.
 */
using System.Collections.Generic;
using Android.Content;
using Java.Security;
using Javax.Net.Ssl;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using KeyManagerFactory = Javax.Net.Ssl.KeyManagerFactory;

namespace AndroidPushNotificationService.Communication
{
    /// <summary>
    /// TLS/SSL certificate.
    /// </summary>
    internal class Certificate
    {
        /// <summary>
        /// Process-wide instance; only the arguments of the first GetInstance call take effect.
        /// </summary>
        private static Certificate _instance;
        /// <summary>
        /// Assigned in GetInstance before the constructor runs, because SetCertificate logs through
        /// it.
        /// </summary>
        private static AndroidLogger _logger;

        /// <summary>
        /// Built contexts keyed by the certificate object, so a given certificate gets its key
        /// store and context built only once.
        /// </summary>
        private readonly Dictionary<AndroidClientCertificate, SSLContext> _contextStores = new Dictionary<AndroidClientCertificate, SSLContext>();
        /// <summary>
        /// Null until the first SslContext read; after that it is returned unchanged.
        /// </summary>
        private SSLContext _sslContext;
        /// <summary>
        /// Null when no alias was given or the lookup failed; then the context carries no client
        /// key.
        /// </summary>
        private AndroidClientCertificate _clientCertificate;

        private Certificate(Context context, string certificateAlias)
        {
            _clientCertificate = SetCertificate(context, certificateAlias);
        }

        /// <summary>
        /// The context is built lazily on the first read, which does the key-store work.
        /// </summary>
        internal SSLContext SslContext
        {
            get
            {
                InitSslSocketIfNeeded();
                return _sslContext;
            }
        }

        /// <summary>
        /// Later calls return the existing instance and ignore their context, alias and logger.
        /// </summary>
        internal static Certificate GetInstance(Context context, string certificateAlias, AndroidLogger androidLogger)
        {
            if (_instance == null)
            {
                // The logger must be set before construction, since SetCertificate may log during
                // the constructor.
                _logger = androidLogger;
                _instance = new Certificate(context, certificateAlias);
            }
            return _instance;
        }

        private void InitSslSocketIfNeeded()
        {
            if (_sslContext == null)
            {
                if (_clientCertificate != null)
                {
                    if (!_contextStores.ContainsKey(_clientCertificate))
                    {
                        KeyManagerFactory keyManagerFactory = KeyManagerFactory.GetInstance("X509");
                        KeyStore keyStore = KeyStore.GetInstance("PKCS12");
                        // Loading with null stream and password gives an empty in-memory key store
                        // that the certificate entry is then written into.
                        keyStore.Load(null, null);
                        // The private key and its chain are stored under the certificate's own
                        // alias with no password, matching the null password passed to the key
                        // manager factory below.
                        keyStore.SetKeyEntry(_clientCertificate.Alias,
                        _clientCertificate.PrivateKey,
                        null,
                        _clientCertificate.Chain);

                        keyManagerFactory.Init(keyStore, null);
                        // The key store is passed along, but GetSslContextForClientKeyManagers
                        // uses only the key managers.
                        _contextStores.Add(_clientCertificate, GetSslContextForClientKeyManagers(keyManagerFactory.GetKeyManagers(), keyStore));
                    }
                    _sslContext = _contextStores[_clientCertificate];
                }
                else
                {
                    // Without a certificate, null key managers make a context that presents no
                    // client certificate.
                    _sslContext = GetSslContextForClientKeyManagers(null, null);
                }
            }
        }

        private static SSLContext GetSslContextForClientKeyManagers(IKeyManager[] clientKeyManagers, KeyStore clientCertificateKeyStore)
        {
            TrustManagerFactory trustManagerFactory = TrustManagerFactory.GetInstance(TrustManagerFactory.DefaultAlgorithm);
            // Trust always comes from the default trust store; the client key store only supplies
            // the client key through the key managers.
            trustManagerFactory.Init((KeyStore)null);
            var trustManagers = trustManagerFactory.GetTrustManagers();

            SSLContext sslContext = SSLContext.GetInstance("TLS");
            // A fresh SecureRandom is used as the randomness source for each context built.
            sslContext.Init(clientKeyManagers, trustManagers, new SecureRandom());
            return sslContext;
        }

        private AndroidClientCertificate SetCertificate(Context context, string certificateAlias)
        {
            AndroidClientCertificateFactory clientCertificateFactory =
                    new AndroidClientCertificateFactory(context);

            AndroidClientCertificate clientCertificate = null;
            // A null or empty alias skips the lookup and returns null.
            if (!string.IsNullOrEmpty(certificateAlias))
            {
                try
                {
                    // Blocks on the async lookup; GetResult rethrows the original exception,
                    // so the catch clauses below can match it.
                    clientCertificate = (AndroidClientCertificate)clientCertificateFactory.CreateAsync(certificateAlias).GetAwaiter().GetResult();
                }
                catch (ClientCertificateNotFoundException)
                {
                    // Both handled failures leave the result null, so the connection proceeds
                    // without a client certificate; other exceptions escape the constructor.
                    _logger.LogNotice("Certificate was not found");
                }
                catch (ClientCertificateException clientCertificateException)
                {
                    _logger.LogNotice($"SetCertificate, exception {clientCertificateException}");
                }
            }

            return clientCertificate;
        }
    }
}
