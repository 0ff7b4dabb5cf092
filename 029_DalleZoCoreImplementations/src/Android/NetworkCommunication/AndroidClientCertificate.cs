/*
 * Represents an Android client certificate as its alias, X509 certificate chain and private key,
 * none of which change after construction. Equality and hashing look only at the alias, so two
 * instances with the same alias match whatever their chains or keys.
 */
namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
    using System;
    using Interfaces.NetworkCommunication;
    using Java.Security;
    using Java.Security.Cert;

    public class AndroidClientCertificate : ClientCertificate
    {
        private readonly string _alias;

        public AndroidClientCertificate(string alias, X509Certificate[] chain, IPrivateKey privateKey)
        {
            _alias = alias;
            Chain = chain;
            PrivateKey = privateKey;
        }

        public override string Alias => _alias;
        public X509Certificate[] Chain { get; private set; }

        public IPrivateKey PrivateKey { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The types must match exactly, so a subclass instance never equals an instance of
            // this class, even with the same alias.
            if (obj.GetType() != GetType())
                return false;
            return Equals((AndroidClientCertificate) obj);
        }

        public override int GetHashCode()
        {
            return Alias?.GetHashCode() ?? 0;
        }

        protected bool Equals(AndroidClientCertificate other)
        {
            return string.Equals(Alias, other.Alias);
        }
    }
}
