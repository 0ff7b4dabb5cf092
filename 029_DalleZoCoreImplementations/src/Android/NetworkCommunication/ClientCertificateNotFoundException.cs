/*
 * A plain exception that carries only a caller-supplied message about a client certificate lookup.
 */
using System;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
    public class ClientCertificateNotFoundException : Exception
    {
        public ClientCertificateNotFoundException(string message)
            : base(message)
        {
        }
    }
}
