/*
 * Write side of a network exchange: data is passed in as a chunked source through Write, and
 * FinishWrite ends the write.
 */
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Writing
{
    public interface INetworkWriter
    {
        void Write(IChunkedDataSource chunkedDataSource);

        void FinishWrite();
    }
}
