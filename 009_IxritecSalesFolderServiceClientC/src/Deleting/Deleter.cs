/*
 * Delegates a delete to the network layer. It asks for a deleter built for the given parameters
 * and sends that deleter the file name.
 */
using Ixritec.SalesFolderService.Client.Core.ContentCopying;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params;

namespace Ixritec.SalesFolderService.Client.Core.Deleting
{
    public class Deleter : IDeleter
    {
        readonly INetworkCommunication networkCommunication;
        readonly IContentCopier contentCopier;

        public Deleter(
            INetworkCommunication networkCommunication)
        {
            this.networkCommunication = networkCommunication;
        }

        public bool Delete(NetworkParams networkParams, string fileName)
        {
            // Requests a deleter on every call and returns that deleter's result unchanged.
            return networkCommunication
                .GetDeleter(networkParams, fileName.Length)
                .Delete(fileName);
        }
    }
}
