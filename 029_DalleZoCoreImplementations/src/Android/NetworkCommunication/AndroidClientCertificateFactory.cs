using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Security;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
    /// <summary>
    /// Reads the client certificate stored under an alias in the device key chain. The key chain
    /// must not be read on the main thread, so the lookup runs on a worker thread.
    /// </summary>
    public class AndroidClientCertificateFactory : IClientCertificateFactory
    {
        private readonly Context _context;

        public AndroidClientCertificateFactory(Context context)
        {
            _context = context;
        }

        public Task<ClientCertificate> CreateAsync(string certificateAlias)
        {
            // Without an alias the connection goes without a client certificate.
            if (string.IsNullOrEmpty(certificateAlias))
            {
                return Task.FromResult<ClientCertificate>(null);
            }

            return Task.Run(() =>
            {
                Java.Security.IPrivateKey privateKey;
                Java.Security.Cert.X509Certificate[] chain;
                try
                {
                    privateKey = KeyChain.GetPrivateKey(_context, certificateAlias);
                    chain = KeyChain.GetCertificateChain(_context, certificateAlias);
                }
                catch (Exception ex)
                {
                    throw new ClientCertificateException($"Client certificate '{certificateAlias}' could not be loaded.", ex);
                }

                if (privateKey == null || chain == null)
                {
                    throw new ClientCertificateNotFoundException($"Client certificate '{certificateAlias}' was not found.");
                }

                return (ClientCertificate)new AndroidClientCertificate(certificateAlias, chain, privateKey);
            });
        }
    }
}
