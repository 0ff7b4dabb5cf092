/*
 * Gives out reader, writer and deleter objects, each built from the same NetworkParams, so one set
 * of connection settings serves every kind of request.
 */
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Deleting;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Reading;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Writing;

namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication
{
    public interface INetworkCommunication
    {
        INetworkReader GetReader(NetworkParams networkParams);
        /// <summary>
        /// Unlike the reader, the writer is given the total content length along with the params,
        /// before any data is written.
        /// </summary>
        INetworkWriter GetWriter(NetworkParams networkParams, long contentLength);

        INetworkDeleter GetDeleter(NetworkParams networkParams, long contentLength);
    }
}
