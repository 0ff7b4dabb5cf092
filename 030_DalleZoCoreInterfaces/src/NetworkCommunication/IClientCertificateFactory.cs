/*
 * Async factory that resolves a ClientCertificate from an alias string.
 */
#region

using System.Threading.Tasks;

#endregion

namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public interface IClientCertificateFactory
    {
        Task<ClientCertificate> CreateAsync(string certificateAlias);
    }
}
