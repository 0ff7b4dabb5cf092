// Stand-in for Java.Security and Java.Security.Cert: key stores and certificates held as .NET X509 certificates.
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Java.Security
{
    public interface IKey
    {
    }

    public interface IPrivateKey : IKey
    {
    }

    /// <summary>
    /// A private key: the .NET certificate that carries it.
    /// </summary>
    public class PrivateKey : Java.Lang.Object, IPrivateKey
    {
        public PrivateKey(X509Certificate2 certificateWithKey)
        {
            CertificateWithKey = certificateWithKey;
        }

        public X509Certificate2 CertificateWithKey { get; private set; }
    }

    public class SecureRandom : Java.Lang.Object
    {
    }

    public class KeyStoreException : Java.Lang.Exception
    {
        public KeyStoreException(string message)
            : base(message)
        {
        }
    }

    public class KeyStore : Java.Lang.Object
    {
        private readonly Dictionary<string, IKey> _keys = new Dictionary<string, IKey>();
        private readonly Dictionary<string, Cert.Certificate[]> _chains = new Dictionary<string, Cert.Certificate[]>();

        private KeyStore(string type)
        {
            Type = type;
        }

        public string Type { get; private set; }

        public static string DefaultType
        {
            get { return "PKCS12"; }
        }

        /// <summary>
        /// Any type name is accepted, unlike Java, which throws KeyStoreException for an unknown
        /// type.
        /// </summary>
        public static KeyStore GetInstance(string type)
        {
            return new KeyStore(type);
        }

        public IEnumerable<string> Aliases()
        {
            return new List<string>(_chains.Keys);
        }

        /// <summary>
        /// A null stream makes an empty store; a PKCS12 stream adds each certificate that has a key
        /// under its friendly name (or its thumbprint when it has none).
        /// </summary>
        public void Load(Stream stream, char[] password)
        {
            _keys.Clear();
            _chains.Clear();
            if (stream == null)
            {
                return;
            }

            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                X509Certificate2Collection collection = X509CertificateLoader.LoadPkcs12Collection(memoryStream.ToArray(),
                    password == null ? null : new string(password), X509KeyStorageFlags.Exportable);
                // Every key entry gets the whole file's certificate list as its chain, in file
                // order, where Java gives each key its own chain.
                var chain = new List<Cert.Certificate>();
                foreach (X509Certificate2 certificate in collection)
                {
                    chain.Add(new Cert.X509Certificate(certificate));
                }

                foreach (X509Certificate2 certificate in collection)
                {
                    if (certificate.HasPrivateKey)
                    {
                        string alias = string.IsNullOrEmpty(certificate.FriendlyName) ? certificate.Thumbprint : certificate.FriendlyName;
                        _keys[alias] = new PrivateKey(certificate);
                        _chains[alias] = chain.ToArray();
                    }
                }
            }
        }

        public void SetKeyEntry(string alias, IKey key, char[] password, Cert.Certificate[] chain)
        {
            _keys[alias] = key;
            _chains[alias] = chain;
        }

        public void SetCertificateEntry(string alias, Cert.Certificate certificate)
        {
            _chains[alias] = new[] { certificate };
        }

        public bool ContainsAlias(string alias)
        {
            return _chains.ContainsKey(alias);
        }

        /// <summary>
        /// The password is ignored, whereas Java throws UnrecoverableKeyException when it is wrong.
        /// </summary>
        public IKey GetKey(string alias, char[] password)
        {
            IKey key;
            return _keys.TryGetValue(alias, out key) ? key : null;
        }

        public Cert.Certificate[] GetCertificateChain(string alias)
        {
            Cert.Certificate[] chain;
            return _chains.TryGetValue(alias, out chain) ? chain : null;
        }

        public Cert.Certificate GetCertificate(string alias)
        {
            Cert.Certificate[] chain = GetCertificateChain(alias);
            return chain != null && chain.Length > 0 ? chain[0] : null;
        }

        internal IEnumerable<KeyValuePair<string, IKey>> KeyEntries
        {
            get { return _keys; }
        }

        internal IEnumerable<Cert.Certificate[]> Chains
        {
            get { return _chains.Values; }
        }
    }
}

namespace Java.Security.Cert
{
    public abstract class Certificate : Java.Lang.Object
    {
        protected Certificate(X509Certificate2 certificate)
        {
            NativeCertificate = certificate;
        }

        public X509Certificate2 NativeCertificate { get; private set; }

        public byte[] GetEncoded()
        {
            return NativeCertificate.RawData;
        }
    }

    public class X509Certificate : Certificate
    {
        public X509Certificate(X509Certificate2 certificate)
            : base(certificate)
        {
        }
    }
}
